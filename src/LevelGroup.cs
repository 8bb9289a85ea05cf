using UnityEngine;

/// <summary>
/// One page of the level select: the levels it holds, what unlocks it and its colours.
/// </summary>
[System.Serializable]
public class LevelGroup
{
	// A localization term, not display text.
	public string levelGroupName;
	public int firstLevelNumberOfGroup;
	public int numberOfLevelsInGroup;
	public int levelsNeededForUnlock;
	public bool requiresFullGame;
	public bool isHardLevelGroup;
	public Color gradientColourTop;
	public Color gradientColourBottom;
	public Color vignetteColour;
	public Color titleTextColour;
}
