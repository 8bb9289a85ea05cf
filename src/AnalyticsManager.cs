/*
 * Sends Unity Analytics custom events for undo, level passed and level reset, each with one
 * "levelNumber" parameter, from an object kept across scene loads.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;

public class AnalyticsManager : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		DontDestroyOnLoad (this);
	}

	// Update is called once per frame
	void Update () 
	{
	
	}
	
	public void EventUndoMove(int levelNumber) 
	{
		Dictionary<string, object> newDict = new Dictionary<string, object> ();
		// The level is sent as a string, not a number: level 7 becomes "Level7".
		newDict.Add ("levelNumber", "Level" + levelNumber.ToString());
		Analytics.CustomEvent ("undoMove", newDict);
	}

	public void EventLevelPassed(int levelNumber) 
	{
		Dictionary<string, object> newDict = new Dictionary<string, object> ();
		newDict.Add ("levelNumber", "Level" + levelNumber.ToString());
		Analytics.CustomEvent ("levelPassed", newDict);
	}

	public void EventLevelReset(int levelNumber) 
	{
		Dictionary<string, object> newDict = new Dictionary<string, object> ();
		newDict.Add ("levelNumber", "Level" + levelNumber.ToString());
		Analytics.CustomEvent ("levelReset", newDict);
	}

}
