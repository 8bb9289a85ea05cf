// Stand-in for the PlayerPrefsX helper: bools and arrays on PlayerPrefs, each value under its own key
// (an array's length under its name), so PlayerPrefs.HasKey sees them. Unwritten reads as false or empty.
using UnityEngine;

public static class PlayerPrefsX
{
	public static void SetBool(string name, bool value) { PlayerPrefs.SetInt(name, value ? 1 : 0); }

	public static bool GetBool(string name) { return PlayerPrefs.GetInt(name) == 1; }

	public static void SetIntArray(string key, int[] intArray)
	{
		PlayerPrefs.SetInt(key, intArray.Length);
		for (int i = 0; i < intArray.Length; i++)
			PlayerPrefs.SetInt(key + "_" + i, intArray[i]);
	}

	public static int[] GetIntArray(string key)
	{
		var values = new int[PlayerPrefs.GetInt(key)];
		for (int i = 0; i < values.Length; i++)
			values[i] = PlayerPrefs.GetInt(key + "_" + i);
		return values;
	}

	public static void SetBoolArray(string key, bool[] boolArray)
	{
		var values = new int[boolArray.Length];
		for (int i = 0; i < values.Length; i++)
			values[i] = boolArray[i] ? 1 : 0;
		SetIntArray(key, values);
	}

	public static bool[] GetBoolArray(string key)
	{
		var values = GetIntArray(key);
		var bools = new bool[values.Length];
		for (int i = 0; i < values.Length; i++)
			bools[i] = values[i] == 1;
		return bools;
	}
}
