/*
 * Checks the undo history on a level board. MoveEnd records a snapshot of each kept piece: kind,
 * position, rotation and FSM values such as merge amount, count and status flags. UndoPressed
 * rebuilds the board from the previous snapshot, naming respawned pieces with their index in it.
 * Start lets the board settle a frame, then records the opening snapshot through LevelTransitionIn
 * and MoveEnd. The undo button enables only once a later snapshot exists.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class UndoTests
{
	LevelScene board;

	public UndoTests()
	{
		Host.Reset();
		board = new LevelScene();
	}

	static PlayMakerFSM Fsm(GameObject g) { return g.GetComponentInChildren<PlayMakerFSM>(); }

	void Start()
	{
		Host.Frame();
		board.undo.LevelTransitionIn();
		board.undo.MoveEnd();
	}

	[Fact]
	public void AMoveCanBeUndoneBackToTheBoardBeforeIt()
	{
		var yellow = board.Place(board.undo.MoverYellowObj, 0, 0);
		Fsm(yellow).FsmVariables.GetFsmFloat("MergedAmount").Value = 0.5f;
		board.Place(board.undo.MoverBlueObj, 2, 0);
		var bat = board.Place(board.undo.MoverBatObj, 4, 0);
		var link = board.Place(board.undo.CountdownLinkObj, 0, 2);
		link.transform.rotation = Quaternion.AngleAxis(90, Vector3.forward);
		Fsm(link).FsmVariables.GetFsmInt("Count").Value = 3;
		var snake = board.PlaceSnake(board.snakeGreen, 0, -2, 2);
		Start();
		Assert.False(board.undo.undoButton.interactable);

		// Changes after the opening snapshot: yellow moved, link counted down, bat destroyed and
		// the snake advanced.
		yellow.transform.position = new Vector3(0, 4, 0);
		Fsm(link).FsmVariables.GetFsmInt("Count").Value = 2;
		Object.Destroy(bat);
		snake.UpdatePositionOfSnakeSegments(new Vector3(2, -2, 0));
		Host.Frame();
		board.undo.MoveEnd();
		Assert.True(board.undo.undoButton.interactable);
		// One step back is available.
		Assert.Equal("1", board.undo.undoText.text);

		board.undo.UndoPressed();
		// Partway through the undo the first piece reads 0. After the remaining 0.15 s the saved
		// 0.5 is back.
		Host.Run(0.05f);
		Assert.Equal(0, Fsm(board.Pieces()[0]).FsmVariables.GetFsmFloat("MergedAmount").Value);
		Host.Run(0.15f);

		var pieces = board.Pieces();
		// The destroyed bat is respawned, and each name ends with its index in the snapshot.
		Assert.Equal(new[] { "MoverYellow(Clone)0", "MoverBlue(Clone)1", "MoverBat(Clone)2", "CountdownLink(Clone)3", "MoverSnakeGreen(Clone)4" }, pieces.Select(p => p.name));
		Assert.Equal(new Vector3(0, 0, 0), pieces[0].transform.position);
		Assert.Equal(0.5f, Fsm(pieces[0]).FsmVariables.GetFsmFloat("MergedAmount").Value);
		Assert.Equal(new[] { "MoverYellow", "MoverBlue", "MoverBat", "Link", "MoverSnake" }, pieces.Select(p => p.tag));
		Assert.Equal(3, Fsm(pieces[3]).FsmVariables.GetFsmInt("Count").Value);
		Assert.Equal(link.transform.rotation, pieces[3].transform.rotation);
		// The two-marker snake is back at -4, -2, 0 on row -2.
		Assert.Equal(new[] { new Vector3(-4, -2, 0), new Vector3(-2, -2, 0), new Vector3(0, -2, 0) }, LevelScene.Positions(pieces[4].GetComponent<SnakeSegments>()));
		// Back at the opening snapshot, so the button disables again.
		Assert.Equal(1, board.undo.CurrentMove);
		Assert.False(board.undo.undoButton.interactable);
	}

	[Fact]
	public void EveryKindOfPieceIsSavedAndSpawnedAgain()
	{
		var u = board.undo;
		var prefabs = new[] { u.MoverRedObj, u.MoverPurpleObj, u.MoverBreakerObj, u.MoverBreakerRedDownObj, u.MoverChocolateLeftObj, u.LinkBrokenObj, u.SnakeBlueObj, u.SectionSnakeGreen, u.MoverVampireObj, u.MoverGhostObj };
		// Ten prefabs placed 3 units apart. Two status flags and two sets of snake points give the
		// snapshot more than positions to restore.
		var placed = prefabs.Select((p, i) => board.Place(p, 3 * i, 0)).ToArray();
		Fsm(placed[2]).FsmVariables.GetFsmBool("EyeStunned").Value = true;
		Fsm(placed[9]).FsmVariables.GetFsmBool("GhostHaunting").Value = true;
		placed[6].GetComponent<SnakeSegments>().PopulateSnakeSegments(new[] { new Vector3(14, 0, 0), new Vector3(16, 0, 0), new Vector3(18, 0, 0) });
		placed[7].GetComponent<SnakeSegments>().PopulateSnakeSegments(new[] { new Vector3(17, 2, 0), new Vector3(19, 2, 0), new Vector3(21, 2, 0) });
		var section = LevelScene.Positions(placed[7].GetComponent<SnakeSegments>());
		Start();
		u.MoveEnd();
		u.UndoPressed();
		Host.Frame();

		var pieces = board.Pieces();
		Assert.Equal(new[] { "MoverRed", "MoverPurple", "Breaker", "BreakerRedDown", "MoverChocolateLeft", "CountdownLinkBroken", "MoverSnakeBlue", "SectionSnakeGreen", "MoverVampire", "MoverGhost" },
			pieces.Select(p => p.name.Substring(0, p.name.IndexOf('('))));
		Assert.True(Fsm(pieces[2]).FsmVariables.GetFsmBool("EyeStunned").Value);
		Assert.True(Fsm(pieces[9]).FsmVariables.GetFsmBool("GhostHaunting").Value);
		// The section's points come back within 1e-4 of where they were.
		Assert.All(section.Zip(LevelScene.Positions(pieces[7].GetComponent<SnakeSegments>())), p => Assert.True(Vector3.Distance(p.First, p.Second) < 1e-4));
	}

	[Fact]
	public void NamePrefixesTellBlueFromBatAndLinksAreKeptOnAnyLayer()
	{
		board.Place(board.undo.MoverBatObj, 0, 0);
		board.Place(board.undo.MoverBlueObj, 2, 0);
		var link = board.Place(board.undo.CountdownLinkObj, 4, 0);
		Fsm(link).FsmVariables.GetFsmInt("Count").Value = 1;
		// This second blue piece is moved to layer 0.
		board.Place(board.undo.MoverBlueObj, 6, 0).layer = 0;
		Start();
		board.undo.MoveEnd();
		board.undo.UndoPressed();
		Host.Frame();

		// Bat and blue come back with their own tags, and the link returns. The blue on layer 0 is
		// not among the clones.
		Assert.Equal(new[] { "MoverBat", "MoverBlue", "Link" }, board.Pieces().Where(p => p.name.Contains("Clone")).Select(p => p.tag));
	}

	[Fact]
	public void TheHistoryKeepsSixSnapshotsAndASingleOneCannotBeUndone()
	{
		var yellow = board.Place(board.undo.MoverYellowObj, 0, 0);
		Start();
		// With only the opening snapshot, undo leaves the very same object in place.
		board.undo.UndoPressed();
		Host.Frame();
		Assert.Same(yellow, board.Pieces().Single());

		for (int i = 1; i <= 7; i++)
		{
			yellow.transform.position = new Vector3(0, i, 0);
			Host.Frame();
			board.undo.MoveEnd();
		}
		// Eight snapshots are taken (y 0 to 7), but only the last six are held, so CurrentMove
		// stops at 6 while TotalMoves counts 7.
		Assert.Equal(6, board.undo.CurrentMove);
		Assert.Equal(7, board.undo.TotalMoves);
		for (int i = 0; i < 6; i++)
		{
			board.undo.UndoPressed();
			Host.Frame();
		}
		// Five undos walk back to y 2, the oldest kept snapshot. The sixth, at move 1, does
		// nothing.
		Assert.Equal(1, board.undo.CurrentMove);
		Assert.Equal(new Vector3(0, 2, 0), board.Pieces().Single().transform.position);
	}

	[Fact]
	public void ReplacingTheLastMoveEndTakesItsPlace()
	{
		var yellow = board.Place(board.undo.MoverYellowObj, 0, 0);
		Start();
		board.undo.MoveEnd();
		yellow.transform.position = new Vector3(0, 6, 0);
		Host.Frame();
		// Snapshot 2 is overwritten with y 6 instead of adding a third.
		board.undo.ReplaceLastMoveEnd();
		Assert.Equal(2, board.undo.CurrentMove);
		board.undo.MoveEnd();
		board.undo.UndoPressed();
		Host.Frame();
		// Undo from snapshot 3 lands on the replaced snapshot at y 6.
		Assert.Equal(new Vector3(0, 6, 0), board.Pieces().Single().transform.position);
	}

	[Fact]
	public void TheUKeyAsksForAnUndoOnceThereIsOne()
	{
		board.Place(board.undo.MoverYellowObj, 0, 0);
		Start();
		Host.Press(KeyCode.U);
		Host.Frame();
		// With only the opening snapshot, U sends nothing.
		Assert.Empty(board.undoFSM.receivedEvents);
		board.undo.MoveEnd();
		Host.Press(KeyCode.U);
		Host.Frame();
		// After a move, U sends the undo event and steps back to move 1.
		Assert.Equal(new[] { "Undo1MoveButton" }, board.undoFSM.receivedEvents);
		Assert.Equal(1, board.undo.CurrentMove);
	}
}
