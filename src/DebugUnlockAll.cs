/*
 * Marks levels completed and level groups unlocked on the LevelManager and saves the same values
 * to PlayerPrefs.
 */
using UnityEngine;

public class DebugUnlockAll : MonoBehaviour 
{
	LevelManager lvlManager;

	public bool firstFew = false;

	void Start () 
	{
		lvlManager = GameObject.Find ("LevelManager").GetComponent<LevelManager>();
	}
	
	public void UnlockAllLevels()
	{
		if (firstFew == true) {
			// First-few mode completes all but the last two free levels: with 12 free levels,
			// levels 1 to 10 are stored and groups 0 to 2 unlock.
			lvlManager.totalLevelsCompleted = (lvlManager.numberOfFreeLevels-2);
			lvlManager.levelGroupsUnlocked[0] = true;
			lvlManager.levelGroupsUnlocked[1] = true;
			lvlManager.levelGroupsUnlocked[2] = true;
			PlayerPrefs.SetInt ("TotalLevelsCompleted", lvlManager.totalLevelsCompleted);

			// Needs numberOfFreeLevels of at least 2, since a negative array size throws.
			int[] myList = new int[lvlManager.numberOfFreeLevels-2];
			for(int i = 0 ; i < (lvlManager.numberOfFreeLevels-2); i++)
			{
				myList[i] = i+1;
			}

			PlayerPrefsX.SetIntArray("LevelsCompleted", myList);
			lvlManager.levelsCompleted = myList;
			PlayerPrefsX.SetBoolArray ("LevelGroupsUnlocked", lvlManager.levelGroupsUnlocked);
		} else {
			// Full mode completes levels 1 to numberOfLevels and unlocks every group.
			lvlManager.totalLevelsCompleted = lvlManager.numberOfLevels;
			PlayerPrefs.SetInt ("TotalLevelsCompleted", lvlManager.totalLevelsCompleted);

			for (int j = 0; j < lvlManager.levelGroupsUnlocked.Length; j++) {
				lvlManager.levelGroupsUnlocked [j] = true;
			}

			int[] myList = new int[lvlManager.numberOfLevels];
			for (int i = 0; i < lvlManager.numberOfLevels; i++) {
				myList [i] = i + 1;
			}
			PlayerPrefsX.SetIntArray ("LevelsCompleted", myList);
			lvlManager.levelsCompleted = myList;
			PlayerPrefsX.SetBoolArray ("LevelGroupsUnlocked", lvlManager.levelGroupsUnlocked);
		}
	}
}
