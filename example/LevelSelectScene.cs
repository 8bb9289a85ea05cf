// Plays the part of the game's scenes: builds the level select and everything the LevelManager looks up, as Unity
// would load it (objects inactive until all their fields are set), and joins the FSM events that the graphs send.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using I2.Loc;
using HutongGames.PlayMaker;

public class LevelSelectScene
{
	public LevelManager levelManager;
	public Purchasing purchasing;
	public SoundManagerParts sound;
	public PlayMakerFSM hudFSM, levelSelectFSM, gameManagerFSM, cameraFSM, processingFSM;
	public SpawnHint undoHint, backHint, undo1MoveHint, introHint;
	public GameObject hud;

	/// <summary>
	/// Build activates the roots in the order Root made them: GameManager, Main Camera,
	/// SoundManager, HUD, LevelSelectCanvas, LevelManager, Purchasing.
	/// </summary>
	readonly List<GameObject> roots = new List<GameObject>();

	public class SoundManagerParts
	{
		internal SoundManager manager;
		public AudioSource main, menu, intro;
		public AudioMixer mixer;
	}

	/// <summary>
	/// With worldPositionStays false, the new object's local position stays zero, so it sits at its
	/// parent's position. Make never deactivates, so whether the object wakes depends on its root.
	/// </summary>
	public static GameObject Make(string name, Transform parent)
	{
		var made = new GameObject(name);
		made.transform.SetParent(parent, false);
		return made;
	}

	GameObject Root(string name)
	{
		var made = new GameObject(name);
		made.SetActive(false);
		roots.Add(made);
		return made;
	}

	/// <summary>
	/// Unlike Host.Prefab, this adds a DestroyAfterDelay of 2. Only LevelUnlockedPFX and
	/// NewPuzzlesPFX are made this way.
	/// </summary>
	static GameObject Prefab(string name)
	{
		var prefab = Host.Prefab(name);
		prefab.AddComponent<DestroyAfterDelay>().delay = 2;
		return prefab;
	}

	/// <summary>
	/// Text is added before Localize so that Localize.SetTerm finds it and writes the term into it.
	/// Until SetTerm runs, Term stays null while the Text shows the given text.
	/// </summary>
	static GameObject TextObject(string name, Transform parent, string text)
	{
		var made = Make(name, parent);
		made.AddComponent<Text>().text = text;
		made.AddComponent<Localize>();
		return made;
	}

	/// <summary>
	/// Every group holds five levels whatever the arguments. The hue feeds all four colours: hue
	/// 0.5 gives top (0.5, 0.2, 0.4), bottom (0.5, 0.1, 0.2), vignette (0.5, 0, 0, 0.5) and title
	/// (1, 0.5, 0.5).
	/// </summary>
	static LevelGroup Group(string term, int first, int needed, bool full, bool hard, float hue)
	{
		return new LevelGroup { levelGroupName = term, firstLevelNumberOfGroup = first, numberOfLevelsInGroup = 5,
			levelsNeededForUnlock = needed, requiresFullGame = full, isHardLevelGroup = hard,
			gradientColourTop = new Color(hue, 0.2f, 0.4f), gradientColourBottom = new Color(hue, 0.1f, 0.2f),
			vignetteColour = new Color(hue, 0, 0, 0.5f), titleTextColour = new Color(1, hue, 0.5f) };
	}

	/// <summary>
	/// The hint prefab's name is the object's name plus "Hint", so UndoButton gives UndoButtonHint.
	/// The key goes into playerPrefsString.
	/// </summary>
	SpawnHint Hint(string name, Transform parent, string key, int level)
	{
		var made = Make(name, parent);
		var hint = made.AddComponent<SpawnHint>();
		hint.playerPrefsString = key;
		hint.levelToShowAt = level;
		hint.hintObject = Host.Prefab(name + "Hint");
		return hint;
	}

	/// <summary>The sound manager as a scene holds it: three sources and the mixer, its intro playing on awake.</summary>
	public static SoundManagerParts BuildSound(GameObject holder)
	{
		var parts = new SoundManagerParts { mixer = new AudioMixer() };
		parts.main = Make("Main", holder.transform).AddComponent<AudioSource>();
		parts.menu = Make("Menu", holder.transform).AddComponent<AudioSource>();
		parts.intro = Make("Intro", holder.transform).AddComponent<AudioSource>();
		parts.manager = holder.AddComponent<SoundManager>();
		parts.manager.introMusicTrack = new AudioClip("Intro", 3);
		parts.manager.mainMusicTrack = new AudioClip("Main", 60);
		parts.manager.menuMusicTrack = new AudioClip("Menu", 45);
		parts.manager.mainMixer = parts.mixer;
		parts.manager.MainMusicSource = parts.main;
		parts.manager.MenuMusicSource = parts.menu;
		parts.manager.IntroAudioSource = parts.intro;
		return parts;
	}

	public static LevelSelectScene Build()
	{
		// Fill sets every field while each root is still inactive. Only then are the roots
		// switched on.
		var scene = new LevelSelectScene();
		scene.Fill();
		foreach (var root in scene.roots)
			root.SetActive(true);
		// The intro clip is taken from the manager's introMusicTrack and started after the roots
		// are active.
		scene.sound.intro.clip = scene.sound.manager.introMusicTrack;
		scene.sound.intro.Play();
		return scene;
	}

	void Fill()
	{
		var gameManager = Root("GameManager");
		gameManagerFSM = gameManager.AddComponent<PlayMakerFSM>();
		var camera = Root("Main Camera");
		// MainCamera is the tag that Unity's Camera.main looks for.
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		cameraFSM = camera.AddComponent<PlayMakerFSM>();
		// Both globals are set before any root is active. LevelScene later overwrites MainCamera
		// with its own camera.
		FsmVariables.GlobalVariables.GetFsmGameObject("GameManager").Value = gameManager;
		FsmVariables.GlobalVariables.GetFsmGameObject("MainCamera").Value = camera;

		var soundObject = Root("SoundManager");
		soundObject.AddComponent<PlayMakerFSM>();
		sound = BuildSound(soundObject);

		hud = Root("HUD");
		hudFSM = hud.AddComponent<PlayMakerFSM>();
		hud.AddComponent<Animator>();
		hud.AddComponent<Canvas>();
		var bar = Make("BottomBar", hud.transform);
		// The hints are shown at levels 2, 3 and 4 for undo, back and undo one move, and at level
		// 1 for the intro. They are created under the bar in that order, with IntroHintPos last.
		undoHint = Hint("UndoButton", bar.transform, "UndoHintShown", 2);
		backHint = Hint("BackButton", bar.transform, "BackHintShown", 3);
		undo1MoveHint = Hint("Undo1MoveButton", bar.transform, "Undo1MoveHintShown", 4);
		introHint = Hint("IntroHintPos", bar.transform, "IntroHintShown", 1);
		var fireFX = Make("LevelSelectFireFX", hud.transform);
		// FireFX and Processing start inactive. They stay inactive children after HUD is switched
		// on.
		fireFX.SetActive(false);
		var upsell = Make("FullGameUpsell", hud.transform);
		var processing = Make("Processing", hud.transform);
		processingFSM = processing.AddComponent<PlayMakerFSM>();
		processing.SetActive(false);
		// ProcessingInfo lives under Processing, and its Localize is handed to Purchasing as
		// processingInfoLoc.
		var processingInfo = TextObject("ProcessingInfo", processing.transform, "");

		var canvas = Root("LevelSelectCanvas");
		var levelSelect = Make("LevelSelect", canvas.transform);
		levelSelectFSM = levelSelect.AddComponent<PlayMakerFSM>();
		var page = Make("Page", levelSelect.transform);
		var container = Make("LevelGroupContainer", page.transform);
		// Five buttons, L1 to L5, match the five levels per group. Program.Describe looks up each
		// button's ButtonBacking, LevelNumberText and Lock children by name.
		for (int i = 1; i <= 5; i++)
		{
			var button = Make("L" + i, container.transform);
			button.AddComponent<Button>();
			button.AddComponent<LoadLevel>();
			Make("ButtonBacking", button.transform).AddComponent<Image>();
			Make("LevelNumberText", button.transform).AddComponent<Text>();
			Make("Lock", button.transform);
		}
		// NextUnlockText is also a child of the container. Describe skips it among the buttons
		// because its name does not start with "L".
		TextObject("NextUnlockText", container.transform, "{0} more to unlock");
		var buttons = Make("SelectButtons", page.transform);
		buttons.AddComponent<CanvasGroup>();
		Make("HintPosition", page.transform).transform.localPosition = new Vector3(0, -3, 0);
		var dots = Make("Dots", canvas.transform);
		for (int i = 1; i <= 6; i++)
			Make("Dot" + i, dots.transform).AddComponent<Image>();

		// LevelManager is added while its root is inactive. All of its fields below are set before
		// Build switches the root on.
		var managerObject = Root("LevelManager");
		var lm = levelManager = managerObject.AddComponent<LevelManager>();
		purchasing = Root("Purchasing").AddComponent<Purchasing>();
		purchasing.processingFeedbackObj = processing;
		purchasing.processingInfoLoc = processingInfo.GetComponent<Localize>();
		purchasing.levelManager = lm;

		// Fifteen free levels match the first three groups, which cover levels 1 to 15 without
		// requiring the full game. Levels 16 to 25 are in groups with requiresFullGame set.
		lm.numberOfLevels = 25;
		lm.numberOfFreeLevels = 15;
		// From the second group on, levelsNeededForUnlock is the first level number minus two. For
		// example, MANSION starts at 6 and needs 4.
		lm.levelGroups = new[] {
			Group("GROUP_GRAVEYARD", 1, 0, false, false, 0.1f),
			Group("GROUP_MANSION", 6, 4, false, false, 0.3f),
			Group("GROUP_ASYLUM", 11, 9, false, false, 0.5f),
			Group("GROUP_CABIN", 16, 14, true, false, 0.7f),
			Group("GROUP_CASTLE", 21, 19, true, true, 0.9f)
		};
		lm.dotActiveColour = new Color(1, 1, 1);
		lm.dotInactiveColour = new Color(1, 1, 1, 0.3f);
		lm.levelGroupContainer = container;
		lm.buttonsContainer = buttons;
		lm.levelGroupName = TextObject("LevelGroupName", page.transform, "");
		lm.levelGroupCompletionAmount = TextObject("CompletionAmount", page.transform, "{0}");
		lm.levelSelectButtonLeft = Make("Left", buttons.transform);
		lm.levelSelectButtonRight = Make("Right", buttons.transform);
		// Program.Describe looks for a copy of this prefab named "Highlight(Clone)" under a
		// button.
		lm.levelHighlight = Host.Prefab("Highlight");
		lm.levelSelectTint = Make("Tint", page.transform).AddComponent<Image>();
		lm.levelCompleteSprite = new Sprite { name = "Complete" };
		lm.levelIncompleteSprite = new Sprite { name = "Incomplete" };
		lm.levelLockedSprite = new Sprite { name = "Locked" };
		lm.levelUnlockedPFX = Prefab("LevelUnlockedPFX");
		lm.newPuzzlesPFX = Prefab("NewPuzzlesPFX");
		lm.levelUnlockedSound = new AudioClip("LevelUnlocked", 1);
		lm.newPuzzlesSound = new AudioClip("NewPuzzles", 3.5f);
		// The hint objects double as the HUD buttons handed to LevelManager.
		lm.undoButton = undoHint.gameObject;
		lm.backButton = backHint.gameObject;
		lm.undo1MoveButton = undo1MoveHint.gameObject;
		lm.UnlockSequenceHint = Host.Prefab("UnlockSequenceHint");
		lm.inputBlocker = Make("InputBlocker", canvas.transform);
		lm.inputBlocker.SetActive(false);
		lm.allCompletedObject = Host.Prefab("AllCompleted");
		lm.purchasingManager = purchasing;
		lm.AchievementsButton = Make("AchievementsButton", page.transform);
		lm.AchievementsButton.AddComponent<Button>();
		lm.NewTag = Make("NewTag", page.transform);
		lm.NewTag.SetActive(false);
		lm.LevelSelectFireFX = fireFX;
		lm.FullGameUpsell = upsell;
		lm.FullGameUpsellBG = Make("UpsellBG", upsell.transform).AddComponent<Image>();
		lm.freeLevelsCompleteObj = Host.Prefab("FreeLevelsComplete");
		lm.premiumAccessObj = Make("PremiumAccess", hud.transform);
		lm.premiumAccessObj.SetActive(false);

		// The LevelSelect graph: its forced moves step one group as the arrow buttons do.
		levelSelectFSM.On("ForceGroupLeftButton", fsm => lm.NextLevelGroup(true));
		levelSelectFSM.On("ForceGroupRightButton", fsm => lm.NextLevelGroup(false));
		// The SoundManager graph toggles ducking.
		soundObject.GetComponent<PlayMakerFSM>().On("SOUND_ToggleDuckMusic", fsm => sound.manager.duckMusic = !sound.manager.duckMusic);
	}
}
