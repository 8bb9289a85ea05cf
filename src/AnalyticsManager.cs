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
		string PartOne = "undoMove";
		Dictionary<string, object> newDict = new Dictionary<string, object> ();
		newDict.Add ("levelNumber", "Level" + levelNumber.ToString());
		Analytics.CustomEvent (PartOne, newDict);
	}

	public void EventLevelPassed(int levelNumber) 
	{
		string PartOne = "levelPassed";
		Dictionary<string, object> newDict = new Dictionary<string, object> ();
		newDict.Add ("levelNumber", "Level" + levelNumber.ToString());
		Analytics.CustomEvent (PartOne, newDict);
	}

	public void EventLevelReset(int levelNumber) 
	{
		string PartOne = "levelReset";
		Dictionary<string, object> newDict = new Dictionary<string, object> ();
		newDict.Add ("levelNumber", "Level" + levelNumber.ToString());
		Analytics.CustomEvent (PartOne, newDict);
	}

}
