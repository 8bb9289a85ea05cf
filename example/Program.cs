// The start: plays Unity's part for the level select of a first start and prints what it shows.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

static class Program
{
	static void Main()
	{
		Host.Reset();
		var scene = LevelSelectScene.Build();
		Host.Run(5);
		Console.WriteLine(Describe(scene.levelManager));
		scene.levelSelectFSM.SendEvent("ForceGroupRightButton");
		Host.Frame();
		Console.WriteLine(Describe(scene.levelManager));
	}

	public static string Describe(LevelManager lm)
	{
		var lines = new System.Collections.Generic.List<string>();
		lines.Add("Level group " + lm.currentGroup + ": " + lm.levelGroupName.GetComponent<Localize>().Term);
		foreach (Transform button in lm.levelGroupContainer.transform)
		{
			if (!button.name.StartsWith("L") || !button.gameObject.activeSelf)
				continue;
			var number = button.FindChild("LevelNumberText");
			var sprite = button.FindChild("ButtonBacking").GetComponent<Image>().sprite;
			var state = button.FindChild("Lock").gameObject.activeSelf ? "locked" : sprite.name.ToLower();
			if (button.FindChild("Highlight(Clone)") != null)
				state += ", highlighted";
			lines.Add("  " + button.name + ": " + (number.gameObject.activeSelf ? number.GetComponent<Text>().text : "-") + " " + state);
		}
		var completion = lm.levelGroupCompletionAmount;
		lines.Add("  completed: " + (completion.activeSelf ? completion.GetComponent<Text>().text : "(hidden)"));
		var next = lm.levelGroupContainer.transform.FindChild("NextUnlockText").gameObject;
		if (next.activeSelf)
			lines.Add("  next unlock: " + next.GetComponent<Text>().text);
		return string.Join(Environment.NewLine, lines);
	}
}
