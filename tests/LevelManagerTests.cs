/*
 * Drives the level-select manager through a built scene. The base constructor wipes PlayerPrefs,
 * so each test starts as a first launch. Each test builds the scene, runs the host clock until
 * start-up loading is done, then calls manager methods and checks saved prefs, slot visuals, FSM
 * flags and spawned HUD children. Progress survives only in PlayerPrefs. Calling Host.Reset and
 * Start again without deleting prefs therefore acts as a relaunch that reloads the same save.
 */
using System.Linq;
using HutongGames.PlayMaker;
using I2.Loc;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Xunit;

public class LevelManagerTests : SceneTest
{
	/// <summary>
	/// Level-select FSM variables, read here for the CanMoveLeft, CanMoveRight and
	/// SelectInputDisabled flags.
	/// </summary>
	FsmVariables SelectVariables { get { return scene.levelSelectFSM.FsmVariables; } }

	[Fact]
	public void AFirstStartWritesTheDefaultsFourSecondsLaterAndShowsGroupZero()
	{
		// Builds the scene by hand instead of calling Start, because Start runs 4.5 seconds and
		// would already be past the moment the defaults are written.
		scene = LevelSelectScene.Build();
		lm = scene.levelManager;
		// Nothing is saved at 3.9 s. The next 0.2 s crosses the four-second mark, so the
		// first-launch defaults land between 3.9 and 4.1 seconds.
		Host.Run(3.9f);
		Assert.False(PlayerPrefs.HasKey("FirstLoad"));
		Host.Run(0.2f);

		Assert.Equal(1, PlayerPrefs.GetInt("CurrentLevel"));
		// Only the first of the five groups starts unlocked.
		Assert.Equal(new[] { true, false, false, false, false }, PlayerPrefsX.GetBoolArray("LevelGroupsUnlocked"));
		// The completed list starts as a lone 0, and later completions are appended after it (0,
		// 3, 4 in a later test).
		Assert.Equal(new[] { 0 }, PlayerPrefsX.GetIntArray("LevelsCompleted"));
		// Level 1 is current, so only slot 1 carries the highlight star.
		Assert.Equal(new[] { "Incomplete*", "Incomplete", "Incomplete", "Incomplete", "Incomplete" }, Enumerable.Range(1, 5).Select(State));
		// Group zero numbers its slots 1 to 5. The same slot shows 8 once the second group is on
		// screen.
		Assert.Equal("3", TextOf(Slot(3).FindChild("LevelNumberText").gameObject));
		Assert.False(lm.NewTag.activeSelf);
		Assert.False(lm.levelGroupCompletionAmount.activeSelf);
	}

	[Fact]
	public void ALaterStartLoadsTheSavedProgressAndShowsTheNewTag()
	{
		Start();
		Complete(1, 2, 3, 4);
		Application.LoadLevel(5);
		lm.SetLevelCurrent();

		// Prefs are kept here, so the second Start loads level 5 as current and four completions.
		Host.Reset();
		Start();

		Assert.Equal(5, lm.currentLevel);
		Assert.Equal(4, lm.totalLevelsCompleted);
		Assert.True(lm.NewTag.activeSelf);
		Assert.Equal(new[] { "Complete", "Complete", "Complete", "Complete", "Incomplete*" }, Enumerable.Range(1, 5).Select(State));
		// Counts completions inside the shown group only: levels 1 to 4 of 1 to 5.
		Assert.Equal("4/5", TextOf(lm.levelGroupCompletionAmount));
	}

	[Fact]
	public void ASavedLevelPastTheFreeLevelsGoesBackToTheLastFreeOneUnlessTheFullGameIsOwned()
	{
		Start();
		// Level 18 lies past the free levels. Without the full game it is pulled back to 15, both
		// in memory and in the saved pref.
		PlayerPrefs.SetInt("CurrentLevel", 18);
		Host.Reset();
		Start();
		Assert.Equal(15, lm.currentLevel);
		Assert.Equal(15, PlayerPrefs.GetInt("CurrentLevel"));

		// Once FullGame is saved as true, the same saved 18 is kept.
		PlayerPrefsX.SetBool("FullGame", true);
		PlayerPrefs.SetInt("CurrentLevel", 18);
		Host.Reset();
		Start();
		Assert.Equal(18, lm.currentLevel);
	}

	[Fact]
	public void AGroupShowsItsNameDotsArrowsAndTheNextUnlockText()
	{
		Start();
		Assert.Equal("GROUP_GRAVEYARD", lm.levelGroupName.GetComponent<Localize>().Term);
		Assert.False(lm.levelSelectButtonLeft.activeSelf);
		Assert.False(SelectVariables.GetFsmBool("CanMoveLeft").Value);
		// The first group hides the left button and clears CanMoveLeft, and Dot6 stays hidden.
		Assert.False(lm.levelGroupContainer.transform.parent.parent.parent.FindChild("Dots").FindChild("Dot6").gameObject.activeSelf);

		// Two completions, then a move right to the second group. Four are needed to open it, so
		// all five slots stay locked and the text reads "2 more to unlock".
		Complete(1, 2);
		lm.NextLevelGroup(false);
		Assert.Equal("GROUP_MANSION", lm.levelGroupName.GetComponent<Localize>().Term);
		Assert.Equal(new[] { "locked", "locked", "locked", "locked", "locked" }, Enumerable.Range(1, 5).Select(State));
		Assert.Equal("2 more to unlock", TextOf(lm.levelGroupContainer.transform.FindChild("NextUnlockText").gameObject));
		Assert.True(SelectVariables.GetFsmBool("CanMoveLeft").Value && SelectVariables.GetFsmBool("CanMoveRight").Value);
		var dots = lm.levelGroupContainer.transform.parent.parent.parent.FindChild("Dots");
		// The dot of the shown group, Dot2 for group index 1, takes the active colour, and the
		// others take the inactive one.
		Assert.Equal(lm.dotActiveColour, dots.FindChild("Dot2").GetComponent<Image>().color);
		Assert.Equal(lm.dotInactiveColour, dots.FindChild("Dot1").GetComponent<Image>().color);

		// After a third completion only one more is needed. Moving right and back redraws the
		// group, and the text switches to the singular term.
		Complete(3);
		lm.NextLevelGroup(false);
		lm.NextLevelGroup(true);
		Assert.Equal("LEVEL_GROUP_UNLOCK_SINGULAR", lm.levelGroupContainer.transform.FindChild("NextUnlockText").GetComponent<Localize>().Term);
	}

	[Fact]
	public void MovingBetweenGroupsIsClampedAndTheFullGameGroupsShowTheUpsell()
	{
		Start();
		// Moving left from group 0 stays at 0.
		lm.NextLevelGroup(true);
		Assert.Equal(0, lm.currentGroup);
		// Six moves right from group 0 stop at group 4, the last of five.
		for (int i = 0; i < 6; i++)
			lm.NextLevelGroup(false);

		Assert.Equal(4, lm.currentGroup);
		Assert.False(lm.levelSelectButtonRight.activeSelf);
		Assert.False(SelectVariables.GetFsmBool("CanMoveRight").Value);
		Assert.True(lm.FullGameUpsell.activeSelf);
		Assert.False(lm.levelGroupContainer.transform.FindChild("NextUnlockText").gameObject.activeSelf);

		// Two moves back, to group 2, hide the upsell again.
		lm.NextLevelGroup(true);
		lm.NextLevelGroup(true);
		Assert.False(lm.FullGameUpsell.activeSelf);
	}

	[Fact]
	public void TheFireEffectPlaysOnHardGroupsOfTheFullGame()
	{
		Start();
		var triggers = scene.hud.GetComponent<Animator>().triggers;
		// Four moves reach group 4 without the full game, and no fire trigger is set.
		for (int i = 0; i < 4; i++)
			lm.NextLevelGroup(false);
		Assert.Empty(triggers);

		lm.fullGameUnlocked = true;
		// At the last group this move is clamped, yet with fullGameUnlocked set it redraws and
		// fires the In trigger.
		lm.NextLevelGroup(false);
		Assert.Equal(new[] { "LevelSelectFireFXIn" }, triggers);
		// With the effect object active, moving back to group 3 ends with the Out trigger.
		lm.LevelSelectFireFX.SetActive(true);
		lm.NextLevelGroup(true);
		Assert.Equal("LevelSelectFireFXOut", triggers.Last());
	}

	[Fact]
	public void TheAllCompleteScreenShowsOnce()
	{
		Start();
		lm.gameObject.AddComponent<DebugUnlockAll>();
		// One frame lets the added debug component start before it is used.
		Host.Frame();
		lm.GetComponent<DebugUnlockAll>().UnlockAllLevels();
		// Moving right and back redraws group 0 with every level done. This spawns the
		// all-complete screen once, saves its flag and logs one analytics event.
		lm.NextLevelGroup(false);
		lm.NextLevelGroup(true);

		Assert.Equal(1, Children(scene.hud, "AllCompleted(Clone)"));
		Assert.True(PlayerPrefsX.GetBool("ShownAllComplete25"));
		Assert.Single(Analytics.events, e => e.Key == "allLevelsComplete");
		Assert.Equal("5/5", TextOf(lm.levelGroupCompletionAmount));
	}

	[Fact]
	public void OpeningTheLevelSelectSignsInShowsTheCurrentGroupAndHidesTheNewTag()
	{
		Start();
		// Completing 1 to 6 and making level 7 current puts the current level in the second group
		// (levels 6 to 10).
		Complete(1, 2, 3, 4, 5, 6);
		Application.LoadLevel(7);
		lm.SetLevelCurrent();
		lm.NewTag.SetActive(true);
		lm.AchievementsButton.GetComponent<Button>().interactable = false;

		// Opening jumps to the current level's group, signs in (which re-enables the achievements
		// button) and hides the NEW tag.
		lm.OpenedLevelSelect();

		Assert.Equal(1, lm.currentGroup);
		Assert.True(lm.AchievementsButton.GetComponent<Button>().interactable);
		Assert.False(lm.NewTag.activeSelf);
		Complete(7);
		// Once signed in, completing a level reports 7 to the leaderboard.
		Assert.Contains("YOUR_LEADERBOARD_ID 7", Social.reports);
	}

	[Fact]
	public void AForcedLevelSelectSetsTheGameManagersNextLevelInsteadOfLoading()
	{
		Start();
		// In forced mode, a slot press writes its level into the game manager FSM's NewLevelToLoad
		// instead of loading a scene.
		lm.ForcedLevelSelect();
		Slot(3).GetComponent<LoadLevel>().LoadTheLevel();
		Assert.Equal(3, scene.gameManagerFSM.FsmVariables.GetFsmInt("NewLevelToLoad").Value);
		Assert.True(Slot(1).GetComponent<LoadLevel>().DoesNotNeedToLoad);

		// Opening the select normally ends forced mode. Slot 4 then loads level 4 within 0.3 s,
		// and the earlier NewLevelToLoad of 3 is left untouched.
		lm.OpenedLevelSelect();
		Slot(4).GetComponent<LoadLevel>().LoadTheLevel();
		Host.Run(0.3f);
		Assert.Equal(4, Application.loadedLevel);
		Assert.Equal(3, scene.gameManagerFSM.FsmVariables.GetFsmInt("NewLevelToLoad").Value);
	}

	[Fact]
	public void TheFinalLevelsHighlightedButtonLoadsItAgain()
	{
		Start();
		PlayerPrefsX.SetBool("FullGame", true);
		PlayerPrefsX.SetBoolArray("LevelGroupsUnlocked", new[] { true, true, true, true, true });
		PlayerPrefs.SetInt("CurrentLevel", 25);
		Host.Reset();
		// A relaunch with the full game, every group open and level 25 saved as current.
		Start();
		lm.OpenedLevelSelect();
		Assert.Equal("Incomplete*", State(5));

		// The highlighted last slot of the last group loads level 25 again.
		Slot(5).GetComponent<LoadLevel>().LoadTheLevel();
		Host.Run(0.3f);
		Assert.Equal(25, Application.loadedLevel);
	}

	[Fact]
	public void CompletedLevelsAreCountedOnceAndSaved()
	{
		Start();
		// The repeated 3 is counted once, so the total is 2 and the saved list is 0, 3, 4.
		Complete(3, 3, 4);
		Assert.Equal(2, lm.totalLevelsCompleted);
		Assert.Equal(2, PlayerPrefs.GetInt("TotalLevelsCompleted"));
		Assert.Equal(new[] { 0, 3, 4 }, PlayerPrefsX.GetIntArray("LevelsCompleted"));
		Assert.True(lm.HasPlayerCompletedLevel(4));
		Assert.False(lm.HasPlayerCompletedLevel(5));
	}

	[Fact]
	public void TheLoadedLevelBecomesCurrentAndSpawnsItsHint()
	{
		Start();
		Application.LoadLevel(3);
		lm.SetLevelCurrent();
		// One frame lets the loaded level's hint spawn. Level 3 gets the back-button hint only.
		Host.Frame();

		Assert.Equal(3, PlayerPrefs.GetInt("CurrentLevel"));
		Assert.Equal(1, Children(scene.hud, "BackButtonHint(Clone)"));
		Assert.Equal(0, Children(scene.hud, "UndoButtonHint(Clone)"));
	}

	[Fact]
	public void TheNextLevelIsPlayableUnlessPastTheEndOrInALockedGroup()
	{
		Start();
		// Current level 1 gives 0 until level 2 is completed, and then 1.
		Assert.Equal(0, lm.IsNextLevelPlayable());
		Complete(2);
		Assert.Equal(1, lm.IsNextLevelPlayable());
		lm.currentLevel = 5;
		// Level 5 gives 2 because the next level opens a locked group. Level 25 gives 2 because
		// nothing comes after it.
		Assert.Equal(2, lm.IsNextLevelPlayable());
		lm.currentLevel = 25;
		Assert.Equal(2, lm.IsNextLevelPlayable());
	}

	[Fact]
	public void UnlockingAGroupAnimatesItsButtonsSavesItAndGivesInputBack()
	{
		Start();
		Complete(1, 2, 3, 4);
		// With four levels done, the unlock sequence blocks input through both the blocker object
		// and the FSM flag.
		lm.UnlockNewLevelGroup();
		Assert.True(lm.inputBlocker.activeSelf);
		Assert.True(SelectVariables.GetFsmBool("SelectInputDisabled").Value);

		// At 3 s the new group is on screen, with all five slots unlocked and numbered 6 to 10.
		// The HUD FSM hears UnlockSequenceComplete, and group 1 is saved as unlocked.
		Host.Run(3f);
		Assert.Equal(1, lm.currentGroup);
		Assert.Equal(new[] { "Incomplete", "Incomplete", "Incomplete", "Incomplete", "Incomplete" }, Enumerable.Range(1, 5).Select(State));
		Assert.Equal("8", TextOf(Slot(3).FindChild("LevelNumberText").gameObject));
		Assert.Contains("UnlockSequenceComplete", scene.hudFSM.receivedEvents);
		Assert.Equal(new[] { true, true, false, false, false }, PlayerPrefsX.GetBoolArray("LevelGroupsUnlocked"));

		// Four seconds later the view is back at group 0, input is restored and one hint sits
		// beside the buttons. With nothing left to open, DoesAnyGroupNeedUnlocking returns 0.
		Host.Run(4f);
		Assert.Equal(0, lm.currentGroup);
		Assert.False(lm.inputBlocker.activeSelf);
		Assert.True(lm.buttonsContainer.activeSelf);
		Assert.False(SelectVariables.GetFsmBool("SelectInputDisabled").Value);
		Assert.Equal(1, Children(lm.buttonsContainer.transform.parent.gameObject, "UnlockSequenceHint(Clone)"));
		Assert.Equal(0, lm.DoesAnyGroupNeedUnlocking());
	}

	[Fact]
	public void AFullGameGroupNeedsTheFullGameToUnlock()
	{
		Start();
		// Groups 1 and 2 are open with 14 completions. Group 3 still reports nothing to unlock
		// until the full game is owned, and then reports 3.
		lm.levelGroupsUnlocked[1] = lm.levelGroupsUnlocked[2] = true;
		lm.totalLevelsCompleted = 14;
		Assert.Equal(0, lm.DoesAnyGroupNeedUnlocking());
		lm.fullGameUnlocked = true;
		Assert.Equal(3, lm.DoesAnyGroupNeedUnlocking());
	}

	[Fact]
	public void ForcingAGroupOpenUnlocksTheFullGameOnceAtATime()
	{
		Start();
		lm.ForceUnlockNewLevelGroup(3);
		// The second forced unlock arrives while the first is still running.
		lm.ForceUnlockNewLevelGroup(4);
		Assert.True(lm.premiumAccessObj.activeSelf);

		// After 8 s only group 3 is saved as open, so the call for group 4 had no effect. The full
		// game is unlocked and the view is back at group 0.
		Host.Run(8f);
		Assert.True(lm.fullGameUnlocked);
		Assert.Equal(new[] { true, false, false, true, false }, PlayerPrefsX.GetBoolArray("LevelGroupsUnlocked"));
		Assert.Equal(0, lm.currentGroup);
	}

	[Fact]
	public void TheFreeLevelsCompleteScreenShowsOnceForEachOfItsTwoCases()
	{
		Start();
		lm.totalLevelsCompleted = 15;
		// With 15 completions, two checks spawn a single screen.
		lm.CheckToShowFullGameUpsell();
		lm.CheckToShowFullGameUpsell();
		Assert.Equal(1, Children(scene.hud, "FreeLevelsComplete(Clone)"));
		// The screen is placed fourth from the end of the HUD's children.
		Assert.Equal(scene.hud.transform.childCount - 4, scene.hud.transform.FindChild("FreeLevelsComplete(Clone)").GetSiblingIndex());

		// The second case is 16 completions with level 15 current and completed. It adds exactly
		// one more screen across two checks.
		lm.totalLevelsCompleted = 16;
		lm.currentLevel = 15;
		Complete(15);
		lm.CheckToShowFullGameUpsell();
		lm.CheckToShowFullGameUpsell();
		Assert.Equal(2, Children(scene.hud, "FreeLevelsComplete(Clone)"));
	}

	[Fact]
	public void TheGroupColoursFollowTheCurrentLevelAndColourItsImage()
	{
		Start();
		// The saved level 7 lies in group 1 while the field says 12. The gradient and vignette
		// getters answer with group 1's colours.
		PlayerPrefs.SetInt("CurrentLevel", 7);
		lm.currentLevel = 12;
		Assert.Equal(lm.levelGroups[1].gradientColourTop, lm.CurrentGroupGradientTopColour());
		Assert.Equal(lm.levelGroups[1].gradientColourBottom, lm.CurrentGroupGradientBottomColour());
		Assert.Equal(lm.levelGroups[1].vignetteColour, lm.CurrentGroupVignetteColour());
		// With the field at 99, beyond every group, the title colour comes from group 0.
		lm.currentLevel = 99;
		Assert.Equal(lm.levelGroups[0].titleTextColour, lm.CurrentGroupTitleTextColour());

		var background = new GameObject("Background");
		background.AddComponent<Image>();
		// After one frame, an image with top set to false takes the bottom gradient colour of the
		// saved level's group.
		background.AddComponent<ColorImageAccordingToLevelGroup>().top = false;
		Host.Frame();
		Assert.Equal(lm.levelGroups[1].gradientColourBottom, background.GetComponent<Image>().color);
	}

	[Fact]
	public void SignInIsTriedTwiceAtMostAndAchievementsAreReportedOnce()
	{
		Start();
		Social.signInSucceeds = false;
		// With failing sign-in, three calls make only two attempts. The achievements button stays
		// disabled, and the achievements UI is not shown.
		lm.AuthSocial();
		lm.AuthSocial();
		lm.AuthSocial();
		Assert.Equal(2, Social.signInTries);
		Assert.False(lm.AchievementsButton.GetComponent<Button>().interactable);
		lm.ShowLeaderboardUI();
		Assert.Equal(0, Social.achievementsShown);

		Social.signInSucceeds = true;
		lm.OpenedLevelSelect();
		// Fifteen completions earn the graveyard achievement. Two further openings report it once,
		// and the mansion achievement is not reported.
		lm.totalLevelsCompleted = 15;
		lm.OpenedLevelSelect();
		lm.OpenedLevelSelect();
		lm.ShowLeaderboardUI();
		Assert.Single(Social.reports, "YOUR_GRAVEYARD_ACHIEVEMENT_ID");
		Assert.DoesNotContain("YOUR_MANSION_ACHIEVEMENT_ID", Social.reports);
		Assert.Equal(1, Social.achievementsShown);
	}

	[Fact]
	public void DebugUnlockAllUnlocksEverythingOrTheFirstFew()
	{
		Start();
		var debug = lm.gameObject.AddComponent<DebugUnlockAll>();
		// firstFew completes levels 1 to 13 and opens the first three groups. Without it, all 25
		// levels are completed and every group opens.
		debug.firstFew = true;
		Host.Frame();
		debug.UnlockAllLevels();
		Assert.Equal(13, lm.totalLevelsCompleted);
		Assert.Equal(Enumerable.Range(1, 13), PlayerPrefsX.GetIntArray("LevelsCompleted"));
		Assert.Equal(new[] { true, true, true, false, false }, PlayerPrefsX.GetBoolArray("LevelGroupsUnlocked"));

		debug.firstFew = false;
		debug.UnlockAllLevels();
		Assert.Equal(25, PlayerPrefs.GetInt("TotalLevelsCompleted"));
		Assert.All(PlayerPrefsX.GetBoolArray("LevelGroupsUnlocked"), Assert.True);
	}
}
