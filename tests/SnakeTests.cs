/*
 * Checks snake pieces on a fresh board: building a snake from its start markers, moving and
 * reverting, and destroying its head, a middle segment or its last segment. Destroying a segment
 * can shrink the snake, turn it into a section, or split it into a mover head and a section tail.
 * Head hits also bring sound, camera shake and squash effects. Positions are compared along x, in
 * segment order from tail to head.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class SnakeTests
{
	LevelScene board;

	public SnakeTests()
	{
		Host.Reset();
		board = new LevelScene();
	}

	/// <summary>
	/// For a four-marker snake this yields EndSegment at -8 through StartSegment at 0.
	/// </summary>
	static float[] Xs(SnakeSegments snake) { return LevelScene.Positions(snake).Select(p => p.x).ToArray(); }

	SnakeSegments Snake(string name) { return board.Pieces().Single(p => p.name.StartsWith(name)).GetComponent<SnakeSegments>(); }

	SnakeSegments StartedSnake()
	{
		// Green snake at the origin with four markers. One frame lets it build its segments.
		var snake = board.PlaceSnake(board.snakeGreen, 0, 0, 4);
		Host.Frame();
		return snake;
	}

	[Fact]
	public void ASnakeIsBuiltFromItsStartMarkersWithItsTrail()
	{
		var snake = StartedSnake();
		Host.Frame();

		Assert.Equal(new[] { "EndSegment", "Segment3", "Segment2", "Segment1", "StartSegment" }, snake.snakeSegments.Select(s => s.name));
		Assert.Equal(new float[] { -8, -6, -4, -2, 0 }, Xs(snake));
		Assert.Null(snake.transform.FindChild("StartPositions"));
		// PreviousPos holds the spot just behind the head, -2.
		Assert.Equal(new Vector3(-2, 0, 0), snake.GetComponent<PlayMakerFSM>().FsmVariables.GetFsmVector3("PreviousPos").Value);
		var trail = snake.GetComponent<SplineTrailRenderer>();
		Assert.Equal(15, trail.spline.knots.Count);
		Assert.Equal(-8.075f, trail.spline.knots[2].position.x, 3);
		Assert.Equal(6.5f, trail.maxLength);
	}

	[Fact]
	public void ASnakeMovesAlongItselfAndReverts()
	{
		var snake = StartedSnake();
		// Moving the head to x 4 drags each segment two places along, so -8..0 becomes -4..4.
		// Revert puts every segment back.
		snake.UpdatePositionOfSnakeSegments(new Vector3(4, 0, 0));
		Assert.Equal(new float[] { -4, -2, 0, 2, 4 }, Xs(snake));
		snake.RevertPositionOfSnakeSegments();
		Assert.Equal(new float[] { -8, -6, -4, -2, 0 }, Xs(snake));
	}

	[Fact]
	public void AHeadHitTurnsTheSnakeIntoASectionWithEffectsSoundAndShake()
	{
		var snake = StartedSnake();
		// Destroying the head turns the snake into a section. The former head spot 0 becomes -1,
		// half a step back from -2.
		snake.SegmentDestroyed("StartSegment");
		Host.Frame();

		Assert.True(snake == null);
		var section = Snake("SectionSnakeGreen");
		Assert.Equal(new float[] { -8, -6, -4, -2, -1 }, Xs(section));
		Assert.Equal(new[] { "CAM_Shake05" }, board.cameraFSM.receivedEvents);
		var sound = GameObject.Find("New Game Object").GetComponent<AudioSource>();
		Assert.Equal(1f, sound.oneShotVolumes.Single());
		Assert.NotNull(GameObject.Find("Squashed(Clone)"));
		Assert.NotNull(GameObject.Find("SquashedLong(Clone)"));
		// The spawned sound object is gone after 1.5 s.
		Host.Run(1.5f);
		Assert.Null(GameObject.Find("New Game Object"));
	}

	[Fact]
	public void ASectionShrinksFromItsHeadAndRemovesItselfWhenEmpty()
	{
		var section = board.Place(board.sectionGreen, 0, 0).GetComponent<SnakeSegments>();
		section.PopulateSnakeSegments(new[] { new Vector3(-6, 0, 0), new Vector3(-4, 0, 0), new Vector3(-2, 0, 0), new Vector3(0, 0, 0) });
		Host.Frame();
		// The points are -6, -4, -2, 0. Hitting Segment1 drops the two head-side points and puts
		// the new end at -3, half a step past -4, and the transform follows that end.
		section.SegmentDestroyed("Segment1");
		Assert.Equal(new float[] { -6, -4, -3 }, Xs(section));
		Assert.Equal(-3, section.transform.position.x);
		// A second hit leaves nothing, and the section removes itself after a frame.
		section.SegmentDestroyed("Segment1");
		Host.Frame();
		Assert.True(section == null);
	}

	[Fact]
	public void HittingTheLastSegmentShrinksTheTail()
	{
		var snake = StartedSnake();
		// Segment3 sits next to the tail end, so only one tail segment is removed.
		snake.SegmentDestroyed("Segment3");
		Assert.Equal(new float[] { -6, -4, -2, 0 }, Xs(snake));
		Assert.Equal(new[] { "EndSegment", "Segment2", "Segment1", "StartSegment" }, snake.snakeSegments.Select(s => s.name));
	}

	[Theory]
	[InlineData(4, 2)]
	[InlineData(12, 10)]
	public void HittingAMiddleSegmentSplitsTheSnakeIntoAHeadAndATailSection(int markers, int hit)
	{
		var snake = board.PlaceSnake(board.snakeGreen, 0, 0, markers);
		Host.Frame();
		snake.SegmentDestroyed("Segment" + hit);
		Host.Frame();

		Assert.True(snake == null);
		// Worked case with 4 markers and a hit on Segment2 at -4: the mover keeps -4, -2, 0 and
		// the section gets -8, -6, -5, ending half a step toward the split.
		Assert.Equal(Enumerable.Range(-hit, hit + 1).Select(i => 2f * i), Xs(Snake("MoverSnakeGreen")));
		Assert.Equal(Enumerable.Range(-markers, markers - hit).Select(i => 2f * i).Append(-2f * hit - 1), Xs(Snake("SectionSnakeGreen")));
	}

	[Fact]
	public void TheDestroySoundPicksAmongAllItsClips()
	{
		var snake = StartedSnake();
		var played = new HashSet<AudioClip>();
		for (int i = 0; i < 12; i++)
		{
			snake.SegmentDestroyed("Segment9");
			var source = GameObject.Find("New Game Object");
			played.Add(source.GetComponent<AudioSource>().oneShots.Single());
			// Renaming the played source lets the next Find return the newly spawned one.
			source.name = "Played";
		}
		Assert.Equal(board.destroyClips.Length, played.Count);
	}

	[Fact]
	public void ASegmentOnASolidReportsItselfOnceAndABlockedSolidIsIgnored()
	{
		var blocked = new GameObject("SolidBlocked") { tag = "Solid" };
		blocked.AddComponent<Collider2D>();
		blocked.transform.position = new Vector3(-4, 0.1f, 0);
		var snake = StartedSnake();
		Host.Frame();
		// The solid named SolidBlocked sits under a segment yet brings no camera shake.
		Assert.Empty(board.cameraFSM.receivedEvents);

		var solid = new GameObject("Solid") { tag = "Solid" };
		var collider = solid.AddComponent<Collider2D>();
		solid.transform.position = new Vector3(-6, 0.1f, 0);
		// Physics sends OnTriggerStay2D in the same frame as Update: the two report once between them.
		var stay = typeof(SegmentTriggerer).GetMethod("OnTriggerStay2D", BindingFlags.Instance | BindingFlags.NonPublic);
		// Index 1 is Segment3 at -6, the segment resting on the new solid.
		stay.Invoke(snake.snakeSegments[1].GetComponent<SegmentTriggerer>(), new object[] { collider });
		Host.Frame();
		Assert.Single(board.cameraFSM.receivedEvents);
		Host.Frame();
		// The next frame trims the tail to -6..0, and no second report follows.
		Assert.Equal(new float[] { -6, -4, -2, 0 }, Xs(snake));
		Assert.Single(board.cameraFSM.receivedEvents);
	}
}
