// Plays the part of a level's scene: the board's "Level" container, the undo manager and the prefabs it and the
// snakes spawn, with the joins that the level's graphs make.
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;

public class LevelScene
{
	/// <summary>
	/// Every piece that Place makes is parented here. Pieces lists only the direct children of this
	/// object, so a piece parented anywhere else is left out of Describe.
	/// </summary>
	public GameObject level = new GameObject("Level");
	public UndoManager undo;
	public PlayMakerFSM undoFSM, cameraFSM;
	public GameObject snakeGreen, sectionGreen, segment;
	/// <summary>
	/// This one array is handed by reference to each snake that Snake builds, so all four snake
	/// prefabs share the same three squash clips.
	/// </summary>
	public AudioClip[] destroyClips = { new AudioClip("Squash1", 1), new AudioClip("Squash2", 1), new AudioClip("Squash3", 1) };

	/// <summary>A piece's graph keeps its FSM's MyPos at the piece's place.</summary>
	public class PieceGraph : MonoBehaviour
	{
		/// <summary>
		/// Each update looks up the PlayMakerFSM on the same object again, so a PieceGraph needs an
		/// FSM beside it. Mover and Link both add the FSM before adding this component.
		/// </summary>
		void Update() { GetComponent<PlayMakerFSM>().FsmVariables.GetFsmVector3("MyPos").Value = transform.position; }
	}

	/// <summary>
	/// The order of the steps matters. The segment prefab must exist before the first Snake call,
	/// because Snake copies the segment field into each SnakeSegments. All four snake prefabs must
	/// exist before the final loop, which gives each snake references to all four.
	/// </summary>
	public LevelScene()
	{
		var camera = new GameObject("Main Camera");
		cameraFSM = camera.AddComponent<PlayMakerFSM>();
		// This replaces the global MainCamera that LevelSelectScene.Fill stored, so any FSM that
		// reads the global from here on gets this level's camera.
		FsmVariables.GlobalVariables.GetFsmGameObject("MainCamera").Value = camera;
		var manager = new GameObject("UndoManager");
		undoFSM = manager.AddComponent<PlayMakerFSM>();
		undo = manager.AddComponent<UndoManager>();
		undoFSM.On("Undo1MoveButton", fsm => undo.UndoPressed());
		// The Text sits two levels down: manager, then UndoCounter, then Text. Program.Describe
		// prints its text as the undos left.
		undo.undoText = LevelSelectScene.Make("Text", LevelSelectScene.Make("UndoCounter", manager.transform).transform).AddComponent<Text>();
		undo.undoButton = manager.AddComponent<Button>();
		undo.MoverYellowObj = Mover("MoverYellow", 9);
		undo.MoverRedObj = Mover("MoverRed", 9);
		undo.MoverBlueObj = Mover("MoverBlue", 9);
		undo.MoverPurpleObj = Mover("MoverPurple", 9);
		undo.MoverBreakerObj = Mover("Breaker", 14);
		// The flags come in (reverse, upDown) pairs: Up is (false, true), Down is (true, true),
		// Left is (false, false) and Right is (true, false). So upDown picks the axis, and reverse
		// is set for Down and Right.
		undo.MoverBreakerRedUpObj = Directed(Mover("BreakerRedUp", 14), false, true);
		undo.MoverBreakerRedDownObj = Directed(Mover("BreakerRedDown", 14), true, true);
		undo.MoverBreakerRedLeftObj = Directed(Mover("BreakerRedLeft", 14), false, false);
		undo.MoverBreakerRedRightObj = Directed(Mover("BreakerRedRight", 14), true, false);
		undo.MoverChocolateUpObj = Directed(Mover("MoverChocolateUp", 9), false, true);
		undo.MoverChocolateDownObj = Directed(Mover("MoverChocolateDown", 9), true, true);
		undo.MoverChocolateLeftObj = Directed(Mover("MoverChocolateLeft", 9), false, false);
		undo.MoverChocolateRightObj = Directed(Mover("MoverChocolateRight", 9), true, false);
		undo.CountdownLinkObj = Link("CountdownLink");
		undo.LinkBrokenObj = Link("CountdownLinkBroken");
		undo.MoverVampireObj = Mover("MoverVampire", 9);
		undo.MoverBatObj = Mover("MoverBat", 16);
		undo.MoverGhostObj = Mover("MoverGhost", 18);
		// This must be assigned here, before the Snake calls below, because each call copies it
		// into its SnakeSegments.
		segment = Host.Prefab("Segment");
		segment.AddComponent<Collider2D>();
		segment.AddComponent<SegmentTriggerer>();
		undo.SnakeGreenObj = snakeGreen = Snake("MoverSnakeGreen", false);
		undo.SnakeBlueObj = Snake("MoverSnakeBlue", false);
		undo.SectionSnakeGreen = sectionGreen = Snake("SectionSnakeGreen", true);
		undo.SectionSnakeBlue = Snake("SectionSnakeBlue", true);
		// Each snake, its own prefab included, receives references to all four snake prefabs.
		foreach (var snake in new[] { undo.SnakeGreenObj, undo.SnakeBlueObj, undo.SectionSnakeGreen, undo.SectionSnakeBlue })
		{
			var parts = snake.GetComponent<SnakeSegments>();
			parts.snakeGreenObj = undo.SnakeGreenObj;
			parts.snakeBlueObj = undo.SnakeBlueObj;
			parts.sectionSnakeGreenObj = undo.SectionSnakeGreen;
			parts.sectionSnakeBlueObj = undo.SectionSnakeBlue;
		}
	}

	// A mover's graph ends itself on MoverDestroy.
	static GameObject Mover(string name, int layer)
	{
		// The action acts on the FSM passed to it rather than capturing prefab. So whichever FSM
		// receives MoverDestroy destroys its own object.
		var prefab = Host.Prefab(name);
		prefab.layer = layer;
		prefab.AddComponent<PlayMakerFSM>().On("MoverDestroy", fsm => Object.Destroy(fsm.gameObject));
		prefab.AddComponent<PieceGraph>();
		return prefab;
	}

	// The direction flags that a red breaker's or a chocolate's graph holds.
	static GameObject Directed(GameObject prefab, bool reverse, bool upDown)
	{
		// This expects a prefab from Mover, which is where the FSM it reads comes from.
		var variables = prefab.GetComponent<PlayMakerFSM>().FsmVariables;
		variables.GetFsmBool("MoverShakeReverse").Value = reverse;
		variables.GetFsmBool("MoverShakeUpDown").Value = upDown;
		return prefab;
	}

	/// <summary>
	/// Link does not go through Mover, so a link gets no layer and no MoverDestroy join. Its FSM
	/// and PieceGraph sit on a Counter child, so MyPos follows the child, and callers reach the FSM
	/// with GetComponentInChildren.
	/// </summary>
	static GameObject Link(string name)
	{
		var prefab = Host.Prefab(name);
		var counter = LevelSelectScene.Make("Counter", prefab.transform);
		counter.AddComponent<PlayMakerFSM>();
		counter.AddComponent<PieceGraph>();
		return prefab;
	}

	/// <summary>
	/// This is an instance method because it reads the segment and destroyClips fields. Green and
	/// blue effects on one snake get the same prefab object.
	/// </summary>
	GameObject Snake(string name, bool section)
	{
		var prefab = Mover(name, 9);
		var parts = prefab.AddComponent<SnakeSegments>();
		prefab.AddComponent<SplineTrailRenderer>();
		parts.onlyASection = section;
		parts.snakeSegmentObj = segment;
		parts.destroyClips = destroyClips;
		parts.pfxSectionDestroyGreen = parts.pfxSectionDestroyBlue = Host.Prefab("Squashed");
		parts.pfxSectionDestroyGreenLong = parts.pfxSectionDestroyBlueLong = Host.Prefab("SquashedLong");
		return prefab;
	}

	/// <summary>A piece as the level scene holds it: under "Level", at its place.</summary>
	public GameObject Place(GameObject prefab, float x, float y)
	{
		// The cast is needed because Instantiate returns Object. Resetting the name drops Unity's
		// "(Clone)" suffix, so name checks such as StartsWith("Count") in Program.Describe see the
		// prefab's own name.
		var piece = (GameObject)Object.Instantiate(prefab, new Vector3(x, y, 0), Quaternion.identity);
		piece.name = prefab.name;
		piece.transform.SetParent(level.transform);
		return piece;
	}

	/// <summary>A snake whose head is at (x, y) and whose start markers lie behind it, two units apart.</summary>
	public SnakeSegments PlaceSnake(GameObject prefab, float x, float y, int markers)
	{
		var snake = Place(prefab, x, y);
		var container = LevelSelectScene.Make("StartPositions", snake.transform);
		// The loop counts down, so children run from the farthest marker to the nearest. For
		// example, a head at x = 0 with two markers puts them at x = -4 and then x = -2.
		for (int i = markers; i >= 1; i--)
			LevelSelectScene.Make("Marker", container.transform).transform.position = new Vector3(x - 2 * i, y, 0);
		// This is assigned only after the markers exist under the container.
		snake.GetComponent<SnakeSegments>().snakeSegmentsStartPosContainer = container.transform;
		return snake.GetComponent<SnakeSegments>();
	}

	/// <summary>
	/// The positions follow the order of the snakeSegments list.
	/// </summary>
	public static Vector3[] Positions(SnakeSegments snake) { return snake.snakeSegments.Select(s => s.transform.position).ToArray(); }

	/// <summary>
	/// The != null test uses UnityEngine.Object equality, which also treats destroyed objects that
	/// are still listed as null, so they drop out.
	/// </summary>
	public GameObject[] Pieces() { return level.transform.Cast<Transform>().Select(t => t.gameObject).Where(g => g != null).ToArray(); }
}
