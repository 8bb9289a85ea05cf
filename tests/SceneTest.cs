/*
 * Every test gets a reset host and empty PlayerPrefs before it runs. The helpers read slot state,
 * text and child counts from the scene that Start builds.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A fresh device and scene for each test; Start builds the example's level select and loads progress.</summary>
public abstract class SceneTest
{
	protected LevelSelectScene scene;
	protected LevelManager lm;

	protected SceneTest()
	{
		Host.Reset();
		PlayerPrefs.DeleteAll();
	}

	protected void Start()
	{
		scene = LevelSelectScene.Build();
		lm = scene.levelManager;
		// 4.5 s carries the clock past the four-second point at which first-launch defaults are
		// written.
		Host.Run(4.5f);
	}

	protected Transform Slot(int slot) { return lm.levelGroupContainer.transform.FindChild("L" + slot); }

	protected string State(int slot)
	{
		if (Slot(slot).FindChild("Lock").gameObject.activeSelf)
			return "locked";
		// Yields "locked", or else the backing sprite's name plus a star when a highlight clone is
		// attached.
		return Slot(slot).FindChild("ButtonBacking").GetComponent<Image>().sprite.name + (Slot(slot).FindChild("Highlight(Clone)") != null ? "*" : "");
	}

	protected static string TextOf(GameObject g) { return g.GetComponent<Text>().text; }

	protected int Children(GameObject g, string name) { return g.transform.Cast<Transform>().Count(t => t.name == name); }

	protected void Complete(params int[] levels)
	{
		foreach (var level in levels)
			lm.SetLevelComplete(level);
	}
}
