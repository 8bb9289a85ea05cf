/*
 * Builds a segmented snake from a chain of GameObjects and draws it as a spline trail. Segment
 * positions come either from child markers read at Start or from an array passed to
 * PopulateSnakeSegments, which rebuilds the list from tail to head and parents every segment to
 * this object. CreateSnakeTrail turns the list into spline knots and sets the trail length, and it
 * depends on the trail that Start assigns. When a segment is hit, SegmentDestroyed either trims
 * the chain in place or replaces this object with one or two new snake or section instances built
 * from the old positions. UpdatePositionOfSnakeSegments and RevertPositionOfSnakeSegments share
 * one position snapshot so that a move can be undone.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class SnakeSegments : MonoBehaviour
{
	public Transform snakeSegmentsStartPosContainer;
	
	/// <summary>
	/// Ordered from tail to head: index 0 is "EndSegment" and the last index is "StartSegment" at
	/// the head. Middle entries are named "Segment" plus a number that counts down from Count-2
	/// next to the tail to 1 next to the head. SegmentDestroyed finds segments by these names, so
	/// the order and the names must stay in step.
	/// </summary>
	public List<GameObject> snakeSegments;

	public GameObject snakeSegmentObj;

	public GameObject snakeBlueObj;

	public GameObject snakeGreenObj;

	public GameObject sectionSnakeBlueObj;

	public GameObject sectionSnakeGreenObj;

	public GameObject pfxSectionDestroyBlue;

	public GameObject pfxSectionDestroyGreen;

	public GameObject pfxSectionDestroyBlueLong;

	public GameObject pfxSectionDestroyGreenLong;


	private GameObject levelContainer;

	private AudioSource aSource;

	public AudioClip[] destroyClips;

	/// <summary>
	/// Snapshot written by UpdatePositionOfSnakeSegments for RevertPositionOfSnakeSegments;
	/// SegmentDestroyed uses a local array of the same name and leaves this field untouched.
	/// </summary>
	private Vector3[] oldSegsPos;

	private SplineTrailRenderer trail;

	public GameObject visualsObj;

	public float snakeLength = 4f;
	
	public float snakeTailLength = 0.5f;
	
	/// <summary>
	/// Distance of the extra knots that CreateSnakeTrail places beside each segment point.
	/// </summary>
	public float smallNodeSpacing = 0.075f;
	
	/// <summary>
	/// Set in Start from whether the object name contains "Green", and used to choose between the
	/// green and blue prefabs and effects.
	/// </summary>
	private bool iAmGreen = true;

	/// <summary>
	/// Section snakes keep their head one unit back from the point they are given, and they react
	/// to a different set of hit segment names.
	/// </summary>
	public bool onlyASection = false;

	private GameObject gameCam;

	private PlayMakerFSM moverSnakeFSM;

	void Start ()
	{
		// A section whose list holds only its two end points has no middle segment left, so it
		// removes itself. Instances made by SegmentDestroyed are populated before their Start
		// runs, so this check sees the rebuilt list.
		if (snakeSegments.Count == 2 && onlyASection) 
		{
			Destroy(gameObject);
			return;
		}

		if (name.Contains ("Green")) {
			iAmGreen = true;
		} else {
			iAmGreen = false;
		}

		levelContainer = GameObject.Find ("Level");
		gameCam = PlayMakerGlobals.Instance.Variables.GetFsmGameObject ("MainCamera").Value;
		moverSnakeFSM = GetComponent<PlayMakerFSM> ();
		// The trail is assigned only here, so UpdateLength and CreateSnakeTrail must not run
		// before Start.
		trail = GetComponent<SplineTrailRenderer> ();
		
		if (snakeSegmentsStartPosContainer != null) 
		{
			GrabSegmentPositions ();
		}
		
		if (snakeSegments.Count > 0) 
		{
			CreateSnakeTrail ();
		}
	}
	
	public void UpdateLength ()
	{
		// Two units per middle segment plus the tail length. For example, 5 entries with a tail of
		// 0.5 give 3*2+0.5 = 6.5, or 5.5 for a section, and a bare two-entry snake gets 0+0.5+0.6
		// = 1.1.
		snakeLength = (snakeSegments.Count - 2f) * 2f;
		snakeLength += snakeTailLength;
		
		if (onlyASection) {
			snakeLength--;
		}
		
		if (snakeSegments.Count == 2) 
		{
			snakeLength += 0.6f;
		}
		
		trail.maxLength = snakeLength;
	}
	
	public void GrabSegmentPositions ()
	{
		// Holds one slot more than there are markers; the last slot keeps its default value
		// because PopulateSnakeSegments places the head at this transform instead of reading it.
		Vector3[] segPositions = new Vector3[snakeSegmentsStartPosContainer.childCount + 1]; 
		
		int count = 0;
		foreach (Transform child in snakeSegmentsStartPosContainer) 
	    {
			segPositions[count] = child.position;
			count++;
	    }
		
		moverSnakeFSM = GetComponent<PlayMakerFSM> ();
		
		if (moverSnakeFSM != null) 
		{
			moverSnakeFSM.FsmVariables.GetFsmVector3 ("PreviousPos").Value = segPositions [segPositions.Length - 2];
		}
		
		// Destroy is deferred to the end of the frame, and the positions are already copied, so
		// removing the markers here does not affect the loop above.
		Destroy (snakeSegmentsStartPosContainer.gameObject);
		PopulateSnakeSegments (segPositions);
	}
	
	void DeleteSegments ()
	{
		foreach (GameObject obj in snakeSegments) {
			Destroy (obj);
		}
		
		snakeSegments.Clear ();
	}
	
	public void PopulateSnakeSegments (Vector3[] posArray)
	{
		// Destroys the old segment objects and empties the list so the new chain does not append
		// to the old one.
		DeleteSegments ();	
		
		moverSnakeFSM = GetComponent<PlayMakerFSM> ();
		
		if (moverSnakeFSM != null) {
			moverSnakeFSM.FsmVariables.GetFsmVector3 ("PreviousPos").Value = posArray [posArray.Length - 2];
		}
		
		GameObject newGameObj;
		// Middle names count down, so 5 positions give EndSegment, Segment3, Segment2, Segment1,
		// StartSegment.
		int count = posArray.Length - 2;
		int i;
		for (i = 0; i < posArray.Length; i++) {
			if (i == 0) {
				newGameObj = new GameObject ();
				newGameObj.name = "EndSegment";
				newGameObj.transform.position = posArray [i];
				snakeSegments.Add (newGameObj);
			} else if (i == posArray.Length - 1) {
				newGameObj = new GameObject ();
				newGameObj.name = "StartSegment";
				
				if (onlyASection) {
					// Pulls the head one unit from this transform toward the preceding position
					// and moves this object along with it.
					Vector3 fixedNewPos = transform.position + (transform.position - posArray [i - 1]).normalized * -1;
					newGameObj.transform.position = fixedNewPos;
					transform.position = fixedNewPos;
				} else {
					newGameObj.transform.position = transform.position;
				}
				
				snakeSegments.Add (newGameObj);
			} else {
				newGameObj = (GameObject)Instantiate (snakeSegmentObj, posArray [i], Quaternion.identity);
				newGameObj.name = "Segment" + count.ToString ();
				snakeSegments.Add (newGameObj);
				count--;
			}
		
		}
		
		// Parenting keeps world positions, so moving this object later drags the whole chain with
		// it.
		AttachSnakeSegments ();
	}
	
	/// <summary>
	/// Takes the name of a hit segment, plays a sound and sends the main camera's FSM a shake
	/// event. It then picks one of four outcomes from the name and the section flag; two of them
	/// replace this object with new instances and destroy it.
	/// </summary>
	public void SegmentDestroyed (string segmentName)
	{
		PlayDestroySound ();
		
		//SHAKE CAMERA!!!!!
		if (gameCam != null) {
			gameCam.GetComponent<PlayMakerFSM> ().SendEvent ("CAM_Shake05");
		}
		
		GameObject newSnakeSegObj = null;
		// Snapshot of every position taken before any branch edits the list; the replacement
		// snakes are built from it.
		Vector3[] oldSegsPos = new Vector3[snakeSegments.Count];
		
		for (int i = 0; i < snakeSegments.Count; i++) {
			oldSegsPos [i] = snakeSegments [i].transform.position;
		}
		
		// Hitting the head of a full snake swaps it for a section prefab built from the same
		// positions, and that section's populate step pulls the head one unit back.
		if (segmentName == "StartSegment" && !onlyASection) {
			SpawnSquashedPFX (transform.position,
			                  snakeSegments [snakeSegments.Count - 2].transform.position, 
			                  true);
			
			if (iAmGreen) {
				newSnakeSegObj = (GameObject)Instantiate (sectionSnakeGreenObj, transform.position, Quaternion.identity);
			} else {
				newSnakeSegObj = (GameObject)Instantiate (sectionSnakeBlueObj, transform.position, Quaternion.identity);
			}
			
			newSnakeSegObj.transform.SetParent (levelContainer.transform);
			newSnakeSegObj.GetComponent<SnakeSegments> ().PopulateSnakeSegments (oldSegsPos);
			Destroy (gameObject);
		} else if (onlyASection && segmentName == "Segment1") {
			GameObject currentEndSegment = snakeSegments [snakeSegments.Count - 2];
			
			SpawnSquashedPFX (currentEndSegment.transform.position,
			                  snakeSegments [snakeSegments.Count - 3].transform.position, 
			                  true);
			
			snakeSegments.Remove (currentEndSegment);

			if(snakeSegments.Count == 2)
			{
				Destroy(gameObject);
				return;
			}

			int lastIndex = snakeSegments.Count - 1;
			snakeSegments[lastIndex].transform.position = currentEndSegment.transform.position;

			// The head takes the removed segment's spot and is then pulled one unit toward its new
			// neighbour, which matches the head spacing that PopulateSnakeSegments gives sections.
			snakeSegments[lastIndex].transform.position = snakeSegments[lastIndex].transform.position + (snakeSegments[lastIndex].transform.position - snakeSegments[lastIndex - 1].transform.position).normalized * -1;
			
			// Children are detached while this transform moves to the new head, otherwise they
			// would move with it, and they are reattached right after.
			DetachSnakeSegments();
			transform.position = snakeSegments [snakeSegments.Count - 1].transform.position;
			
			AttachSnakeSegments();
			Destroy (currentEndSegment);
			// Removing a segment on the head side shifts every number by one, so all names are
			// rebuilt.
			RenameSegmentsProperly ();
			CreateSnakeTrail ();
		} else if (segmentName == "Segment" + (snakeSegments.Count - 2).ToString ()) {
			GameObject firstSegment = snakeSegments [1];
			
			SpawnSquashedPFX (firstSegment.transform.position,
			                  snakeSegments [2].transform.position, 
			                  true);
			
			snakeSegments.Remove (firstSegment);
			snakeSegments [0].transform.position = firstSegment.transform.position;
			Destroy (firstSegment);
			CreateSnakeTrail ();
		} else if (int.Parse (segmentName.Substring ("Segment".Length)) < snakeSegments.Count - 2) {
			//SO here we have to do something a bit fancy...
			
			int finalMaxSegmentInNewSnake = snakeSegments.Count - 1 - int.Parse (segmentName.Substring ("Segment".Length));
			
			//now let's split at this segment name
			
			Vector3[] snake1Positions = new Vector3[snakeSegments.Count - finalMaxSegmentInNewSnake];
			// Segment k sits at index idx = Count-1-k, and the chain is cut there so that both
			// halves share the hit position: indices 0 to idx form the tail half and idx to last
			// form the head half. For example, 6 entries hit at Segment2 give idx 3, a head half
			// of 3 positions and a tail half of 4.
			Vector3[] snake2Positions = new Vector3[finalMaxSegmentInNewSnake + 1];
			
			for (int i = 0; i < oldSegsPos.Length; i++) {
				if (i < finalMaxSegmentInNewSnake) {
					snake2Positions [i] = oldSegsPos [i];
				} else if (i == finalMaxSegmentInNewSnake) {
					snake2Positions [i] = oldSegsPos [i];
					snake1Positions [i - finalMaxSegmentInNewSnake] = oldSegsPos [i];
				} else if (i == oldSegsPos.Length - 1) {
					if (!onlyASection) {
						snake1Positions [i - finalMaxSegmentInNewSnake] = oldSegsPos [i];
					} else {
						// The head is pushed one unit outward because the new section's populate
						// step pulls it one unit back toward the same neighbour, which puts it
						// exactly at its old position.
						snake1Positions [i - finalMaxSegmentInNewSnake] = oldSegsPos [i] + (oldSegsPos [i] - oldSegsPos [i - 1]).normalized * 1;
					}
				} else if (i > finalMaxSegmentInNewSnake) {
					snake1Positions [i - finalMaxSegmentInNewSnake] = oldSegsPos [i];
				}
			}
			
			// At a cut only the long effect plays, turned along the tail half.
			SpawnSquashedPFX (snake2Positions [snake2Positions.Length - 1],
			                  snake2Positions [snake2Positions.Length - 2],
			                  false);
			
			// The head half keeps this snake's kind: a full snake stays full and a section stays a
			// section.
			Vector3 spawnPos = snake1Positions [snake1Positions.Length - 1];
			
			if (iAmGreen) {
				if (!onlyASection) {
					newSnakeSegObj = (GameObject)Instantiate (snakeGreenObj, spawnPos, Quaternion.identity);
				} else {
					newSnakeSegObj = (GameObject)Instantiate (sectionSnakeGreenObj, spawnPos, Quaternion.identity);
				}
			} else {
				if (!onlyASection) {
					newSnakeSegObj = (GameObject)Instantiate (snakeBlueObj, spawnPos, Quaternion.identity);
				} else {
					newSnakeSegObj = (GameObject)Instantiate (sectionSnakeBlueObj, spawnPos, Quaternion.identity);
				}
			}
			
			newSnakeSegObj.transform.SetParent (levelContainer.transform);

			newSnakeSegObj.GetComponent<SnakeSegments> ().PopulateSnakeSegments (snake1Positions);
			
			// The tail half always becomes a section, so its head is pulled one unit back from the
			// cut toward the tail.
			spawnPos = snake2Positions [snake2Positions.Length - 1];
			
			if (iAmGreen) {
				newSnakeSegObj = (GameObject)Instantiate (sectionSnakeGreenObj, spawnPos, Quaternion.identity);
			} else {
				newSnakeSegObj = (GameObject)Instantiate (sectionSnakeBlueObj, spawnPos, Quaternion.identity);
			}
			
			newSnakeSegObj.transform.SetParent (levelContainer.transform);
			newSnakeSegObj.GetComponent<SnakeSegments> ().PopulateSnakeSegments (snake2Positions);
			
			Destroy (gameObject);
		}
	}
	
	void PlayDestroySound ()
	{
		GameObject aSourceObj = new GameObject ();
		aSource = aSourceObj.AddComponent<AudioSource> ();
		
		// Any of the destroy clips may play. The temporary source is removed after 1.5 seconds.
		aSource.PlayOneShot (destroyClips [UnityEngine.Random.Range (0, destroyClips.Length)], PlayMakerGlobals.Instance.Variables.GetFsmFloat ("SFXVolume").Value);
		
		Destroy (aSourceObj, 1.5f);
	}
	
	public void RenameSegmentsProperly ()
	{
		// Same countdown naming as PopulateSnakeSegments, reapplied after the list is edited.
		int count = snakeSegments.Count - 2;
		
		for (int i = 0; i < snakeSegments.Count; i++) {
			if (i == 0) {
				snakeSegments [i].name = "EndSegment";
			} else if (i == snakeSegments.Count - 1) {
				snakeSegments [i].name = "StartSegment";
			} else {
				snakeSegments [i].name = "Segment" + count.ToString ();
				count--;
			}
		}
	}
	

	/// <summary>
	/// Moves the head to newStartPos and shifts every other segment forward by as many slots as the
	/// move covers, at two units per slot. The loop runs from the tail upward, so each later index
	/// is read before it is overwritten. Example: 5 entries and a 4-unit move give moveDistance 2,
	/// so index 4 goes to newStartPos, index 3 goes 2 units behind it and indices 0 to 2 take the
	/// old positions of indices 2 to 4.
	/// </summary>
	public void UpdatePositionOfSnakeSegments (Vector3 newStartPos)
	{
		oldSegsPos = new Vector3[snakeSegments.Count];
		
		for (int i = 0; i < snakeSegments.Count; i++) {
			oldSegsPos [i] = snakeSegments [i].transform.position;
		}
		
		float moveDistance = Vector3.Distance (newStartPos, snakeSegments [snakeSegments.Count - 1].transform.position) / 2f;
		Vector3 moveDirection = (newStartPos - snakeSegments [snakeSegments.Count - 1].transform.position).normalized;

		int count = (int)moveDistance - 1;
		
		for (int i = 0; i < snakeSegments.Count; i++) {
			if (i == snakeSegments.Count - 1) {
				snakeSegments [i].transform.position = newStartPos;
			} else if (i >= snakeSegments.Count - 1 - (moveDistance - 1)) {
				snakeSegments [i].transform.position = newStartPos + moveDirection * (-2 * count);
				count--;
			} else {
				snakeSegments [i].transform.position = snakeSegments [i + (int)moveDistance].transform.position;
			}
		}
	}
	

	public void RevertPositionOfSnakeSegments ()
	{
		
		// There is nothing to restore until UpdatePositionOfSnakeSegments has run once.
		if (oldSegsPos == null) {
			return;
		}
		
		for (int i = 0; i < oldSegsPos.Length; i++) {
			snakeSegments [i].transform.position = oldSegsPos [i];
		}
	}

	public void AttachSnakeSegments ()
	{
		foreach (GameObject obj in snakeSegments) {
			obj.transform.SetParent (transform, true);
		}
	}
	
	public void DetachSnakeSegments ()
	{
		foreach (GameObject obj in snakeSegments) {
			// Setting parent directly also keeps each segment's world position.
			obj.transform.parent = null;
		}
	}
	
	public void SpawnSquashedPFX (Vector3 current, Vector3 direction, bool end)
	{
		// Here direction is a neighbouring position, and this point lies one unit from current
		// toward it.
		Vector3 moveDir = current + (current - direction).normalized * -1;
		GameObject newObj;
		
		if (iAmGreen) {
			
			if (end) {
				newObj = (GameObject)Instantiate (pfxSectionDestroyGreen, current, Quaternion.identity);
				// End hits get a short effect at the point plus a long effect one unit further
				// along the chain.
				newObj = (GameObject)Instantiate (pfxSectionDestroyGreenLong, moveDir, Quaternion.identity);
			} else {
				newObj = (GameObject)Instantiate (pfxSectionDestroyGreenLong, current, Quaternion.identity);
			}
		} else {
			if (end) {
				newObj = (GameObject)Instantiate (pfxSectionDestroyBlue, current, Quaternion.identity);
				newObj = (GameObject)Instantiate (pfxSectionDestroyBlueLong, moveDir, Quaternion.identity);
			} else {
				newObj = (GameObject)Instantiate (pfxSectionDestroyBlueLong, current, Quaternion.identity);
			}
			
		}
		
		Vector3 dir = current - direction;
		float rotZ = Mathf.Atan2 (dir.y, dir.x) * Mathf.Rad2Deg;
		Quaternion rot = Quaternion.AngleAxis (rotZ, Vector3.forward);
		// The angle is taken from the neighbour-to-current vector in the XY plane, about the Z
		// axis. The Slerp factor deltaTime*100 is clamped to 1, so frame times of 10 ms or more
		// give the full angle. Only the long effect held in newObj is turned.
		newObj.transform.rotation = Quaternion.Slerp (transform.rotation, rot, Time.deltaTime * 100);
	}
	
	public void CreateSnakeTrail ()
	{
		UpdateLength ();

		if (visualsObj != null) 
		{
			// Turns the visuals to point from their own position toward the segment next to the
			// head.
			Vector3 dir = snakeSegments [snakeSegments.Count - 2].transform.position - visualsObj.transform.position;

			float rotZ = Mathf.Atan2 (dir.y, dir.x) * Mathf.Rad2Deg;
			Quaternion rot = Quaternion.AngleAxis (rotZ, Vector3.forward);
			visualsObj.transform.rotation = Quaternion.Slerp (transform.rotation, rot, Time.deltaTime * 100);
		}

		// Clears both the rendered trail and its spline so knots from an earlier build do not
		// remain.
		trail.Clear();
		trail.spline.Clear ();
		
		// Adds three knots per segment, so 4 segments give 12 knots. The tail and head each repeat
		// their own point twice, and every point also gets knots offset by smallNodeSpacing along
		// the line to a neighbour. Because the loop reads i+1 and i-1, at least two segments are
		// needed.
		for (int i = 0; i < snakeSegments.Count; i++) {
			if (i == 0) {
				trail.spline.knots.Add (new Knot (snakeSegments [i].transform.position));
				trail.spline.knots.Add (new Knot (snakeSegments [i].transform.position));
				trail.spline.knots.Add (new Knot (snakeSegments [i].transform.position + (snakeSegments [i].transform.position - snakeSegments [i + 1].transform.position).normalized * smallNodeSpacing));
			} else if (i == snakeSegments.Count - 1) {
				trail.spline.knots.Add (new Knot (snakeSegments [i].transform.position + (snakeSegments [i].transform.position - snakeSegments [i - 1].transform.position).normalized * smallNodeSpacing));
				trail.spline.knots.Add (new Knot (snakeSegments [i].transform.position));
				trail.spline.knots.Add (new Knot (snakeSegments [i].transform.position));
			} else {
				trail.spline.knots.Add (new Knot (snakeSegments [i].transform.position + (snakeSegments [i].transform.position - snakeSegments [i - 1].transform.position).normalized * smallNodeSpacing));
				trail.spline.knots.Add (new Knot (snakeSegments [i].transform.position));
				trail.spline.knots.Add (new Knot (snakeSegments [i].transform.position + (snakeSegments [i].transform.position - snakeSegments [i + 1].transform.position).normalized * smallNodeSpacing));
			}
		}
		
		trail.spline.Parametrize ();
	}
	
	
}
