/*
 * Drives the game's interface scripts through the Host player loop and checks what they leave
 * behind: the loaded level, events an FSM received, animator triggers, analytics events,
 * screenshots, active flags and transforms. Host.Frame advances one fixed step and Host.Run
 * advances a span of seconds, so each timing check brackets a delay between two run lengths. A key
 * given to Host.Press reads as down only during the following frame. The tests that use scene or
 * lm call Start first.
 */
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Xunit;

public class InterfaceTests : SceneTest
{
	/// <summary>
	/// AddComponent already sends Awake; the one frame also sends any Start the script declares, so
	/// it is ready before the test calls it.
	/// </summary>
	LoadLevel Loader()
	{
		var loader = new GameObject("Button").AddComponent<LoadLevel>();
		Host.Frame();
		return loader;
	}

	[Fact]
	public void LoadTheLevelBlocksOutLoadsAnIndexAfterADelayOrSetsTheNextLevelOnce()
	{
		Start();
		var loader = Loader();
		loader.DoesNotNeedToLoad = true;
		loader.LevelToLoadNum = 4;
		loader.LoadTheLevel();
		Assert.Equal("BlockOutButton", scene.hudFSM.receivedEvents.Last());

		loader.DoesNotNeedToLoad = false;
		loader.LevelToLoad = "Credits";
		loader.LoadTheLevel();
		// The load is delayed: still level 0 after 0.2 s but 4 after 0.3 s, and a null
		// loadedLevelName shows the index overload ran even though LevelToLoad names Credits.
		Host.Run(0.2f);
		Assert.Equal(0, Application.loadedLevel);
		Host.Run(0.1f);
		Assert.Equal(4, Application.loadedLevel);
		Assert.Null(Application.loadedLevelName);

		// With SetLevelInsteadOfLoad, the first call only stores 6 in NewLevelToLoad and leaves
		// level 4; a second identical call is what loads 6.
		loader.SetLevelInsteadOfLoad = true;
		loader.LevelToLoadNum = 6;
		loader.LoadTheLevel();
		Host.Run(0.5f);
		Assert.Equal(6, scene.gameManagerFSM.FsmVariables.GetFsmInt("NewLevelToLoad").Value);
		Assert.Equal(4, Application.loadedLevel);
		loader.LoadTheLevel();
		Host.Run(0.5f);
		Assert.Equal(6, Application.loadedLevel);

		// With index 0 the name is loaded instead, and with no frame run in between, so this load
		// happens inside the call itself.
		loader.LevelToLoadNum = 0;
		loader.LoadTheLevel();
		Assert.Equal("Credits", Application.loadedLevelName);
	}

	[Fact]
	public void TheLevelListMakesAButtonForEachLevelByTheHighestLevel()
	{
		PlayerPrefs.SetInt("HighestLevel", 3);
		var list = new GameObject("List");
		// Kept inactive while its fields are filled, so LevelList gets Awake only at
		// SetActive(true), after numberOfLevels and the three prefabs are set.
		list.SetActive(false);
		var levels = list.AddComponent<LevelList>();
		levels.numberOfLevels = 4;
		foreach (var kind in new[] { "Open", "Complete", "Locked" })
		{
			var prefab = Host.Prefab(kind);
			prefab.AddComponent<LoadLevel>();
			LevelSelectScene.Make("Text", prefab.transform).AddComponent<Text>();
			if (kind == "Open") levels.levelButtonPrefab = prefab;
			if (kind == "Complete") levels.levelButtonCompletePrefab = prefab;
			if (kind == "Locked") levels.levelButtonLockedPrefab = prefab;
		}
		LevelSelectScene.Make("Old", list.transform);
		list.SetActive(true);
		Host.Frame();

		// Exactly four children remain, so the Old child has gone within that one frame; with
		// HighestLevel 3, levels 1 and 2 come out Complete, 3 Open and 4 Locked.
		var buttons = list.transform.Cast<Transform>().ToList();
		Assert.Equal(new[] { "Complete(Clone)", "Complete(Clone)", "Open(Clone)", "Locked(Clone)" }, buttons.Select(b => b.name));
		Assert.Equal(new[] { 1, 2, 3, 4 }, buttons.Select(b => b.GetComponent<LoadLevel>().LevelToLoadNum));
		// The third button's Text child carries its level number as a string.
		Assert.Equal("3", buttons[2].GetComponentInChildren<Text>().text);
	}

	[Fact]
	public void TheLevelNameIsLocalizedAndMarkedSolvedWhenCompleted()
	{
		Start();
		var title = new GameObject("LevelName");
		title.AddComponent<Text>().text = "Solved";
		title.AddComponent<Localize>();
		var localizer = title.AddComponent<LocalizeLevelName>();
		Host.Frame();
		scene.gameManagerFSM.FsmVariables.GetFsmString("LevelName").Value = "LEVEL_3";
		Application.LoadLevel(3);

		// The first call shows the LevelName value as set; only after Complete(3) does the same
		// call add the yellow (Solved) line under it.
		localizer.UpdateLevelNameLoc();
		Assert.Equal("LEVEL_3", title.GetComponent<Text>().text);
		Complete(3);
		localizer.UpdateLevelNameLoc();
		Assert.Equal("LEVEL_3\n<color=yellow><size=20>(Solved)</size></color>", title.GetComponent<Text>().text);
	}

	[Fact]
	public void ReloadingWipesLoadsTheSameLevelAndSkipsTheIntroOnce()
	{
		Start();
		Application.LoadLevel(5);
		var reload = new GameObject("Reload").AddComponent<ReloadLevel>();
		var loads = 0;
		lm.gameObject.AddComponent<LevelLoadCounter>().loaded = () => loads++;
		Host.Frame();
		Host.Press(KeyCode.R);
		Host.Frame();
		reload.ReloadThisLevel();
		// The Wipe trigger comes within 0.45 s but the reload only between 0.45 and 0.55 s,
		// counted by LevelLoadCounter on lm's object.
		Host.Run(0.45f);
		Assert.Equal(new[] { "Wipe" }, scene.hud.GetComponent<Animator>().triggers);
		Assert.Equal(0, loads);
		Host.Run(0.1f);
		Assert.Equal(1, loads);
		Assert.Equal(5, Application.loadedLevel);
		Assert.DoesNotContain("SkipIntro", scene.cameraFSM.receivedEvents);
		// A second R press within 0.25 s after the reload sends SkipIntro, which the first load
		// did not, and adds no second Wipe.
		Host.Press(KeyCode.R);
		Host.Run(0.25f);
		Assert.Equal(new[] { "SkipIntro" }, scene.cameraFSM.receivedEvents);
		Assert.Single(scene.hud.GetComponent<Animator>().triggers);
		// Object's == counts a destroyed object as null, so this passes once Host has carried out
		// a Destroy of the component or its object.
		Assert.True(reload == null);
	}

	/// <summary>
	/// Host.LevelLoaded sends OnLevelWasLoaded to every live behaviour; the Action lets the test
	/// count the calls in a local.
	/// </summary>
	class LevelLoadCounter : MonoBehaviour
	{
		public System.Action loaded;

		void OnLevelWasLoaded(int level) { loaded(); }
	}

	[Fact]
	public void AnalyticsGetsTheUndoPassedAndResetEventsWithTheLevel()
	{
		// No frame is run: each method is called directly and the stub Analytics records its event
		// at once; level 5 reaches the data as the string Level5.
		var analytics = new GameObject("Analytics").AddComponent<AnalyticsManager>();
		analytics.EventUndoMove(3);
		analytics.EventLevelPassed(4);
		analytics.EventLevelReset(5);
		Assert.Equal(new[] { "undoMove", "levelPassed", "levelReset" }, Analytics.events.Select(e => e.Key));
		Assert.Equal("Level5", Analytics.events[2].Value["levelNumber"]);
	}

	[Fact]
	public void KeysToggleTheHudShowTheQuitPromptQuitAndTakeAScreenshot()
	{
		var hud = new GameObject("HUD");
		hud.AddComponent<Canvas>().enabled = false;
		hud.AddComponent<CaptureScreenshot>();
		var keys = new GameObject("Keys");
		keys.AddComponent<HUDVisibilityToggler>();
		keys.AddComponent<Button>();
		var quit = keys.AddComponent<QuitButton>();
		quit.QuitPromptContainer = new GameObject("QuitPrompt");
		quit.QuitPromptContainer.SetActive(false);
		// After this first frame the scripts have turned the disabled Canvas on and the Button's
		// interactable off.
		Host.Frame();
		Assert.False(keys.GetComponent<Button>().interactable);
		Assert.True(hud.GetComponent<Canvas>().enabled);

		Host.Press(KeyCode.F1);
		Host.Run(0.05f);
		Assert.Single(Application.screenshots);
		// Each H press toggles the HUD object's own active flag within one frame, off and then
		// back on.
		Host.Press(KeyCode.H);
		Host.Frame();
		Assert.False(hud.activeSelf);
		Host.Press(KeyCode.H);
		Host.Frame();
		Assert.True(hud.activeSelf);

		// QuitYesButton gets its Start in the next frame; the Escape press then both shows the
		// prompt and sets quitRequested in a single frame.
		keys.AddComponent<QuitYesButton>();
		Host.Frame();
		Host.Press(KeyCode.Escape);
		Host.Frame();
		Assert.True(quit.QuitPromptContainer.activeSelf);
		Assert.True(Application.quitRequested);
	}

	[Fact]
	public void TheCameraShakesWhileShakeLastsThenReturns()
	{
		var cam = new GameObject("Camera");
		cam.transform.position = new Vector3(1, 2, -10);
		var shake = cam.AddComponent<CameraShake>();
		shake.shake = 0.1f;
		Host.Frame();
		Assert.NotEqual(new Vector3(1, 2, -10), cam.transform.position);
		// Within 0.2 s the shake runs down to exactly 0 and the camera is back at its start;
		// Vector3 here has no tolerance, so the position must match exactly.
		Host.Run(0.2f);
		Assert.Equal(0, shake.shake);
		Assert.Equal(new Vector3(1, 2, -10), cam.transform.position);
	}

	[Fact]
	public void EffectsShadowsAndDelaysDoWhatTheySay()
	{
		var shadow = new GameObject("Shadow");
		shadow.AddComponent<SpriteRenderer>();
		LevelSelectScene.Make("Part", shadow.transform).AddComponent<SpriteRenderer>();
		shadow.AddComponent<OffsetShadow>();
		var upright = new GameObject("Upright");
		upright.transform.rotation = Quaternion.AngleAxis(30, Vector3.forward);
		upright.AddComponent<KeepUpright>();
		var prefab = Host.Prefab("Piece");
		prefab.AddComponent<AttachEffect>().EffectToAttach = Host.Prefab("Sparkle");
		// The clone is built with isPrefab unset, so unlike its prefab it is in the scene and gets
		// Awake at once and Start in the next frame.
		var piece = (GameObject)Object.Instantiate(prefab, new Vector3(2, 0, 0), Quaternion.identity);
		piece.AddComponent<DestroyAfterDelay>().delay = 0.5f;
		Host.Frame();

		var colour = HutongGames.PlayMaker.FsmVariables.GlobalVariables.GetFsmColor("ShadowColour").Value;
		// The alpha comes from the global ShadowColour variable, and every SpriteRenderer under
		// the shadow, the child included, takes the same colour.
		Assert.Equal(0.35f, colour.a);
		Assert.All(shadow.transform.GetComponentsInChildren<SpriteRenderer>(), r => Assert.Equal(colour, r.color));
		Assert.Equal(new Vector3(0.015f, -0.0175f, 0), shadow.transform.position);
		Assert.Equal(Quaternion.identity, upright.transform.rotation);
		// The attached Sparkle clone sits at the piece's world position, (2, 0, 0).
		Assert.Equal(new Vector3(2, 0, 0), piece.transform.FindChild("Sparkle(Clone)").position);
		// The piece is still alive 0.4 s after its first frame and gone by 0.6 s, bracketing its
		// 0.5 s delay.
		Host.Run(0.4f);
		Assert.True(piece != null);
		Host.Run(0.2f);
		Assert.True(piece == null);
	}
}
