/*
 * Shows a hint object at most once per PlayerPrefs key. Start makes sure the key exists and is
 * false, and TrySpawnHint spawns the hint only while the key is false, then sets it to true.
 */
using UnityEngine;

public class SpawnHint : MonoBehaviour
{
	public string playerPrefsString;

	public int levelToShowAt;
	
	public GameObject hintObject;


	void Start ()
	{
		if (!PlayerPrefs.HasKey (playerPrefsString)) {
			PlayerPrefsX.SetBool (playerPrefsString, false);	
		}
	}


	void Update ()
	{
		
	}

	public void TrySpawnHint ()
	{
		if (!PlayerPrefsX.GetBool (playerPrefsString)) {
			GameObject newHint = (GameObject)Instantiate (hintObject, transform.position, Quaternion.identity);		
			// The hint goes under this object's grandparent and takes this object's local
			// position, so it sits at the same local offset from the grandparent; its scale starts
			// at zero.
			newHint.transform.SetParent (transform.parent.parent, false);
			newHint.transform.localScale = Vector3.zero;
			newHint.transform.localPosition = transform.localPosition;
		}
		
		// Set whether or not a hint spawned, so later calls do nothing.
		PlayerPrefsX.SetBool (playerPrefsString, true);
	}
}
