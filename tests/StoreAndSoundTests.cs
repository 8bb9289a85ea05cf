/*
 * Covers the store and the sound manager. Store tests build the level-select scene and drive buys
 * and restores through the billing binding, where MarkPaid decides whether a product counts as
 * bought. Results are checked in the processing FSM, the localised info term and saved prefs.
 * Sound tests build a sound manager under an inactive holder, start its intro by hand, then step
 * the clock to check track handover, crossfade, ducking and muting.
 */
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Xunit;

public class StoreAndSoundTests : SceneTest
{
	/// <summary>
	/// Localisation term of the processing info text, used to tell which outcome was shown.
	/// </summary>
	string Info { get { return scene.purchasing.processingInfoLoc.Term; } }

	[Fact]
	public void ProductsAreAskedForAtStartAndAgainOnlyUntilLoaded()
	{
		int answers = 0;
		Billing.DidFinishRequestForBillingProductsEvent += (products, error) => answers++;
		scene = LevelSelectScene.Build();
		// One frame after the build, the first product request has not succeeded.
		Host.Frame();
		Assert.False(scene.purchasing.m_productsRequestedSuccessfully);
		// Buying before products load fails with the connection message and sets off a second
		// request.
		scene.purchasing.BuyItem("iap_tot_all_puzzles");
		Assert.Equal("TRANSACTION_FAILED_CONNECTION", Info);
		Host.Frame();
		// Two answers so far, and the localised price is loaded.
		Assert.Equal(2, answers);
		Assert.True(scene.purchasing.m_productsRequestedSuccessfully);
		Assert.Equal("$2.99", scene.purchasing.fullGameLocalisedPrice);
		// Once loaded, asking again sends no third request.
		scene.purchasing.TryRequestProducts();
		Host.Frame();
		Assert.Equal(2, answers);
	}

	[Fact]
	public void AnUnpaidBuyClosesTheProcessingScreenAndUnlocksNothing()
	{
		Start();
		scene.purchasing.BuyItem("iap_tot_all_puzzles");
		Assert.True(scene.processingFSM.gameObject.activeSelf);
		// Eight seconds let the processing screen wait and then close, in that order.
		Host.Run(8);
		Assert.Equal(new[] { "ProcessingWaitAndClose", "ProcessingClose" }, scene.processingFSM.receivedEvents);
		Assert.False(PlayerPrefsX.GetBool("FullGame"));
		Assert.False(scene.purchasing.IsFullGameUnlocked());
		Assert.Equal(new[] { true, false, false, false, false }, lm.levelGroupsUnlocked);
	}

	[Fact]
	public void APaidBuyUnlocksTheFullGameAndASecondBuyIsRefused()
	{
		Start();
		// Marking the product as paid makes the buy succeed. It opens groups 1 to 3 but not group
		// 4.
		NPBinding.Billing.MarkPaid("iap_tot_all_puzzles");
		scene.purchasing.BuyItem("iap_tot_all_puzzles");
		Host.Run(8);

		Assert.True(PlayerPrefsX.GetBool("FullGame"));
		Assert.True(scene.purchasing.IsFullGameUnlocked());
		Assert.Contains("PurchasedFullGame", scene.hudFSM.receivedEvents);
		Assert.Equal(new[] { true, true, true, true, false }, PlayerPrefsX.GetBoolArray("LevelGroupsUnlocked"));
		Assert.True(lm.fullGameUnlocked);

		// A second buy of the owned product shows TRANSACTION_FAILED.
		scene.purchasing.BuyItem("iap_tot_all_puzzles");
		Assert.Equal("TRANSACTION_FAILED", Info);
	}

	[Fact]
	public void ARestoreFindsNoneUnlessPaidThenUnlocks()
	{
		Start();
		// A restore with nothing paid shows RESTORE_PURCHASES_NONE.
		scene.purchasing.RestoreCompletedTransactions();
		Host.Frame();
		Assert.Equal("RESTORE_PURCHASES_NONE", Info);

		NPBinding.Billing.MarkPaid("iap_tot_all_puzzles");
		scene.purchasing.RestoreCompletedTransactions();
		Host.Run(8);
		Assert.Contains("ProcessingClose", scene.processingFSM.receivedEvents);
		Assert.True(PlayerPrefsX.GetBool("FullGame"));
		Assert.True(PlayerPrefsX.GetBoolArray("LevelGroupsUnlocked")[3]);
	}

	LevelSelectScene.SoundManagerParts Sound()
	{
		var holder = new GameObject("SoundManager");
		// The holder stays inactive while the parts are assembled, so the components' Awake runs
		// only after all sources exist.
		holder.SetActive(false);
		var parts = LevelSelectScene.BuildSound(holder);
		holder.SetActive(true);
		parts.intro.clip = parts.manager.introMusicTrack;
		parts.intro.Play();
		return parts;
	}

	[Fact]
	public void OneSoundManagerPlaysMainAfterTheIntroAndCrossfadesToMenu()
	{
		var sound = Sound();
		// A second manager removes itself, leaving one.
		var second = Sound();
		Host.Frame();
		Assert.True(second.manager == null);
		Assert.Equal(0.8f, sound.main.volume);
		Assert.True(sound.main.isPlaying);
		Assert.False(sound.menu.isPlaying);

		sound.manager.playMainTrack = false;
		// The menu track is still silent at 2.5 s and mid-fade at 3.5 s. At 4.5 s it is at 0.8 and
		// the main track has stopped.
		Host.Run(2.5f);
		Assert.Equal(0, sound.menu.volume);
		Host.Run(1);
		Assert.InRange(sound.menu.volume, 0.4f, 0.6f);
		Assert.InRange(sound.main.volume, 0.2f, 0.4f);
		Host.Run(1);
		Assert.Equal(0.8f, sound.menu.volume);
		Assert.False(sound.main.isPlaying);
	}

	[Fact]
	public void MusicDucksAndMutesAndSoundEffectsMute()
	{
		var sound = Sound();
		float vol;
		// Ducking lowers musicVol to about -12 by 0.2 s and to -20 by 0.5 s. Releasing it returns
		// to 0 within 0.5 s.
		sound.manager.duckMusic = true;
		Host.Run(0.2f);
		sound.mixer.GetFloat("musicVol", out vol);
		Assert.InRange(vol, -13, -11);
		Host.Run(0.3f);
		sound.mixer.GetFloat("musicVol", out vol);
		Assert.Equal(-20, vol);
		sound.manager.duckMusic = false;
		Host.Run(0.5f);
		sound.mixer.GetFloat("musicVol", out vol);
		Assert.Equal(0, vol);

		FsmVariables.GlobalVariables.GetFsmFloat("SFXVolume").Value = 0.5f;
		Host.Frame();
		Assert.Equal(0.5f, FsmVariables.GlobalVariables.GetFsmFloat("SFXVolume").Value);
		// Muting sets musicVol to -80 and zeroes the global SFXVolume. Unmuting effects brings
		// back the 0.5 set earlier.
		sound.manager.muteSFX = sound.manager.muteMusic = true;
		Host.Frame();
		sound.mixer.GetFloat("musicVol", out vol);
		Assert.Equal(-80, vol);
		Assert.Equal(0, FsmVariables.GlobalVariables.GetFsmFloat("SFXVolume").Value);
		sound.manager.muteSFX = false;
		Host.Frame();
		sound.mixer.GetFloat("sfxVol", out vol);
		Assert.Equal(0, vol);
		Assert.Equal(0.5f, FsmVariables.GlobalVariables.GetFsmFloat("SFXVolume").Value);
	}

	[Fact]
	public void TheMenuSongRestartsOnceAfterALevelLoads()
	{
		var sound = Sound();
		sound.manager.playMainTrack = false;
		// Past the crossfade, a swapped menu clip stays in place.
		Host.Run(3.1f);
		var other = new AudioClip("Other", 10);
		sound.menu.clip = other;
		Host.Frame();
		Assert.Same(other, sound.menu.clip);

		// A level load puts the menu track back once, and a later swap then stays.
		Application.LoadLevel(2);
		Host.Frame();
		Assert.Same(sound.manager.menuMusicTrack, sound.menu.clip);
		sound.menu.clip = other;
		Host.Frame();
		Assert.Same(other, sound.menu.clip);
	}
}
