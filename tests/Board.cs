using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A level scene's board: the "Level" container, the undo manager and the prefabs it and the snakes spawn.</summary>
public class Board
{
	public GameObject level = new GameObject("Level");
	public UndoManager undo;
	public PlayMakerFSM undoFSM, cameraFSM;
	public GameObject snakeGreen, sectionGreen, segment;
	public AudioClip[] destroyClips = { new AudioClip("Squash1", 1), new AudioClip("Squash2", 1), new AudioClip("Squash3", 1) };

	public Board()
	{
		var camera = new GameObject("Main Camera");
		cameraFSM = camera.AddComponent<PlayMakerFSM>();
		FsmVariables.GlobalVariables.GetFsmGameObject("MainCamera").Value = camera;
		var manager = new GameObject("UndoManager");
		undoFSM = manager.AddComponent<PlayMakerFSM>();
		undo = manager.AddComponent<UndoManager>();
		undo.undoText = LevelSelectScene.Make("Text", LevelSelectScene.Make("UndoCounter", manager.transform).transform).AddComponent<Text>();
		undo.undoButton = manager.AddComponent<Button>();
		undo.MoverYellowObj = Mover("MoverYellow", 9);
		undo.MoverRedObj = Mover("MoverRed", 9);
		undo.MoverBlueObj = Mover("MoverBlue", 9);
		undo.MoverPurpleObj = Mover("MoverPurple", 9);
		undo.MoverBreakerObj = Mover("Breaker", 14);
		undo.MoverBreakerRedUpObj = Mover("BreakerRedUp", 14);
		undo.MoverBreakerRedDownObj = Mover("BreakerRedDown", 14);
		undo.MoverBreakerRedLeftObj = Mover("BreakerRedLeft", 14);
		undo.MoverBreakerRedRightObj = Mover("BreakerRedRight", 14);
		undo.MoverChocolateUpObj = Mover("MoverChocolateUp", 9);
		undo.MoverChocolateDownObj = Mover("MoverChocolateDown", 9);
		undo.MoverChocolateLeftObj = Mover("MoverChocolateLeft", 9);
		undo.MoverChocolateRightObj = Mover("MoverChocolateRight", 9);
		undo.CountdownLinkObj = Link("CountdownLink");
		undo.LinkBrokenObj = Link("CountdownLinkBroken");
		undo.MoverVampireObj = Mover("MoverVampire", 9);
		undo.MoverBatObj = Mover("MoverBat", 16);
		undo.MoverGhostObj = Mover("MoverGhost", 18);
		segment = Host.Prefab("Segment");
		segment.AddComponent<Collider2D>();
		segment.AddComponent<SegmentTriggerer>();
		undo.SnakeGreenObj = snakeGreen = Snake("MoverSnakeGreen", false);
		undo.SnakeBlueObj = Snake("MoverSnakeBlue", false);
		undo.SectionSnakeGreen = sectionGreen = Snake("SectionSnakeGreen", true);
		undo.SectionSnakeBlue = Snake("SectionSnakeBlue", true);
		foreach (var snake in new[] { undo.SnakeGreenObj, undo.SnakeBlueObj, undo.SectionSnakeGreen, undo.SectionSnakeBlue })
		{
			var parts = snake.GetComponent<SnakeSegments>();
			parts.snakeGreenObj = undo.SnakeGreenObj;
			parts.snakeBlueObj = undo.SnakeBlueObj;
			parts.sectionSnakeGreenObj = undo.SectionSnakeGreen;
			parts.sectionSnakeBlueObj = undo.SectionSnakeBlue;
		}
	}

	// A mover's graph ends itself on MoverDestroy.
	static GameObject Mover(string name, int layer)
	{
		var prefab = Host.Prefab(name);
		prefab.layer = layer;
		prefab.AddComponent<PlayMakerFSM>().On("MoverDestroy", fsm => Object.Destroy(fsm.gameObject));
		return prefab;
	}

	static GameObject Link(string name)
	{
		var prefab = Host.Prefab(name);
		LevelSelectScene.Make("Counter", prefab.transform).AddComponent<PlayMakerFSM>();
		return prefab;
	}

	GameObject Snake(string name, bool section)
	{
		var prefab = Mover(name, 9);
		var parts = prefab.AddComponent<SnakeSegments>();
		prefab.AddComponent<SplineTrailRenderer>();
		parts.onlyASection = section;
		parts.snakeSegments = new System.Collections.Generic.List<GameObject>();
		parts.snakeSegmentObj = segment;
		parts.destroyClips = destroyClips;
		parts.pfxSectionDestroyGreen = parts.pfxSectionDestroyBlue = Host.Prefab("Squashed");
		parts.pfxSectionDestroyGreenLong = parts.pfxSectionDestroyBlueLong = Host.Prefab("SquashedLong");
		return prefab;
	}

	/// <summary>A piece as the level scene holds it: under "Level", its FSM knowing its place.</summary>
	public GameObject Place(GameObject prefab, float x, float y)
	{
		var piece = (GameObject)Object.Instantiate(prefab, new Vector3(x, y, 0), Quaternion.identity);
		piece.name = prefab.name;
		piece.transform.SetParent(level.transform);
		piece.GetComponentInChildren<PlayMakerFSM>().FsmVariables.GetFsmVector3("MyPos").Value = new Vector3(x, y, 0);
		return piece;
	}

	/// <summary>A snake whose head is at (x, y) and whose start markers lie behind it, two units apart.</summary>
	public SnakeSegments PlaceSnake(GameObject prefab, float x, float y, int markers)
	{
		var snake = Place(prefab, x, y);
		var container = LevelSelectScene.Make("StartPositions", snake.transform);
		for (int i = markers; i >= 1; i--)
			LevelSelectScene.Make("Marker", container.transform).transform.position = new Vector3(x - 2 * i, y, 0);
		snake.GetComponent<SnakeSegments>().snakeSegmentsStartPosContainer = container.transform;
		return snake.GetComponent<SnakeSegments>();
	}

	public static Vector3[] Positions(SnakeSegments snake) { return snake.snakeSegments.Select(s => s.transform.position).ToArray(); }

	public GameObject[] Pieces() { return level.transform.Cast<Transform>().Select(t => t.gameObject).Where(g => g != null).ToArray(); }
}
