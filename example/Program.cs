// The start: plays Unity's part for the level select of a first start and prints what it shows, then taps level 2,
// plays a move on its board and undoes it.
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
		// SendEvent runs the joined action at once, so NextLevelGroup(false) has already run
		// before Frame.
		scene.levelSelectFSM.SendEvent("ForceGroupRightButton");
		Host.Frame();
		Console.WriteLine(Describe(scene.levelManager));

		// This steps back to the first group, so the button named L2 is level 2.
		scene.levelSelectFSM.SendEvent("ForceGroupLeftButton");
		scene.levelManager.levelGroupContainer.transform.FindChild("L2").GetComponent<LoadLevel>().LoadTheLevel();
		Host.Run(0.3f);
		Console.WriteLine("Loaded level " + Application.loadedLevel);
		PlayLevel(new LevelScene());
	}

	// The level's scene as Unity loads it, then one move as its graphs make it, then U.
	static void PlayLevel(LevelScene board)
	{
		// The board holds two yellows, a blue, a countdown link whose Counter FSM has Count 3, and
		// a green snake. The snake's head is at (0, -2) with markers at (-4, -2) and (-2, -2).
		var yellow = board.Place(board.undo.MoverYellowObj, 0, 0);
		board.Place(board.undo.MoverYellowObj, 2, 0);
		board.Place(board.undo.MoverBlueObj, 4, 2);
		board.Place(board.undo.CountdownLinkObj, 2, 2).GetComponentInChildren<PlayMakerFSM>().FsmVariables.GetFsmInt("Count").Value = 3;
		var snake = board.PlaceSnake(board.snakeGreen, 0, -2, 2);
		Host.Frame();
		// The transition and the first MoveEnd run before any piece moves.
		board.undo.LevelTransitionIn();
		board.undo.MoveEnd();
		Console.WriteLine(Describe(board, "before the move"));

		// The move puts the yellow at (0, 4). The snake is detached, its head moved four units
		// right, its segments updated to the new head position, and then it is reattached.
		yellow.transform.position = new Vector3(0, 4, 0);
		snake.DetachSnakeSegments();
		snake.transform.position = new Vector3(4, -2, 0);
		snake.UpdatePositionOfSnakeSegments(snake.transform.position);
		snake.AttachSnakeSegments();
		Host.Frame();
		board.undo.MoveEnd();
		Console.WriteLine(Describe(board, "after the move"));

		Host.Press(KeyCode.U);
		Host.Run(0.5f);
		Console.WriteLine(Describe(board, "after U"));
	}

	public static string Describe(LevelScene board, string when)
	{
		// The first line reads the undo counter's text as the undos left.
		var lines = new System.Collections.Generic.List<string> { "Board " + when + " (undos left: " + board.undo.undoText.text + ")" };
		foreach (var piece in board.Pieces())
		{
			var line = "  " + piece.name + " at " + Place(piece.transform.position);
			var snake = piece.GetComponent<SnakeSegments>();
			if (snake != null)
				line += ", body " + string.Join(" ", snake.snakeSegments.Select(s => Place(s.transform.position)));
			// A countdown link's FSM lives on its Counter child, hence GetComponentInChildren.
			if (piece.name.StartsWith("Count"))
				line += ", count " + piece.GetComponentInChildren<PlayMakerFSM>().FsmVariables.GetFsmInt("Count").Value;
			lines.Add(line);
		}
		return string.Join(Environment.NewLine, lines);
	}

	static string Place(Vector3 p) { return "(" + p.x + ", " + p.y + ")"; }

	public static string Describe(LevelManager lm)
	{
		var lines = new System.Collections.Generic.List<string>();
		lines.Add("Level group " + lm.currentGroup + ": " + lm.levelGroupName.GetComponent<Localize>().Term);
		foreach (Transform button in lm.levelGroupContainer.transform)
		{
			// This skips NextUnlockText and any inactive button.
			if (!button.name.StartsWith("L") || !button.gameObject.activeSelf)
				continue;
			var number = button.FindChild("LevelNumberText");
			var sprite = button.FindChild("ButtonBacking").GetComponent<Image>().sprite;
			// An active Lock wins over the sprite. Otherwise the sprite name is lowercased, so
			// "Complete" becomes "complete".
			var state = button.FindChild("Lock").gameObject.activeSelf ? "locked" : sprite.name.ToLower();
			if (button.FindChild("Highlight(Clone)") != null)
				state += ", highlighted";
			// A hidden number text prints as "-".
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
