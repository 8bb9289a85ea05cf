// Stand-in for UnityEngine's runtime services: Time, Input, Application, Screen, PlayerPrefs and Debug.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get { return Host.deltaTime; } }

		public static float time { get { return (float)Host.now; } }
	}

	public enum KeyCode { F1, H, Escape, R, U }

	public static class Input
	{
		static readonly List<KeyCode> pressed = new List<KeyCode>(), down = new List<KeyCode>(), up = new List<KeyCode>();

		internal static void Press(KeyCode key) { pressed.Add(key); }

		internal static void NextFrame()
		{
			up.Clear();
			up.AddRange(down);
			down.Clear();
			down.AddRange(pressed);
			pressed.Clear();
		}

		internal static void Reset() { pressed.Clear(); down.Clear(); up.Clear(); }

		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
	}

	/// <summary>No scene is written, so a load only records the level and sends OnLevelWasLoaded.</summary>
	public static class Application
	{
		public static int loadedLevel { get; private set; }

		public static string loadedLevelName { get; private set; }

		public static bool quitRequested { get; private set; }

		public static readonly List<string> screenshots = new List<string>();

		internal static void Reset()
		{
			loadedLevel = 0;
			loadedLevelName = null;
			quitRequested = false;
			screenshots.Clear();
		}

		public static void LoadLevel(int index)
		{
			loadedLevel = index;
			loadedLevelName = null;
			Host.LevelLoaded(index);
		}

		/// <summary>
		/// loadedLevel keeps its old value here, whereas in Unity it becomes the loaded scene's
		/// index.
		/// </summary>
		public static void LoadLevel(string name)
		{
			loadedLevelName = name;
			Host.LevelLoaded(loadedLevel);
		}

		public static void Quit() { quitRequested = true; }

		/// <summary>
		/// Records only the name: superSize is ignored and no image is written, unlike Unity.
		/// </summary>
		public static void CaptureScreenshot(string filename, int superSize) { screenshots.Add(filename); }
	}

	public static class Screen
	{
		public static int sleepTimeout;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	/// <summary>Kept in memory for the life of the process.</summary>
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

		public static int GetInt(string key) { int value; return ints.TryGetValue(key, out value) ? value : 0; }

		public static void SetInt(string key, int value) { ints[key] = value; }

		public static bool HasKey(string key) { return ints.ContainsKey(key); }

		public static void DeleteAll() { ints.Clear(); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
	}
}
