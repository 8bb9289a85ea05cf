/*
 * Keeps one persistent music and sound controller that crossfades between a main track and a menu
 * track and mutes or ducks audio through an AudioMixer. Awake reads the music and sound-effect
 * volumes from global FSM variables. Update starts playback on its first frame and then, every
 * frame, runs the crossfade once the intro source has stopped and applies the mute and duck
 * settings. While sound effects are muted the global SFXVolume is set to zero, and it is restored
 * afterwards.
 */
using UnityEngine;
using UnityEngine.Audio;


[RequireComponent(typeof(AudioSource))]
class SoundManager : MonoBehaviour
{
	
	public AudioClip introMusicTrack;

	public AudioClip mainMusicTrack;
	
	public AudioClip menuMusicTrack;
	
	public AudioMixer mainMixer;
	
	public AudioSource MainMusicSource;
	
	public AudioSource MenuMusicSource;
	
	public AudioSource IntroAudioSource;
	
	public bool playMainTrack = true;
	
	public bool duckMusic;
	
	public float duckMusicAmount = -20f;
	
	public bool muteMusic;
	
	public bool muteSFX;
	
	private bool resetMenuSong = true;
	
	private float MusicVolume;
	
	private float MaxSFXVolume;
	
	private bool sfxMuted;
	
	private HutongGames.PlayMaker.FsmFloat SFXVolume;

	private bool setup;
	
	private static SoundManager instance = null;
	
	/// <summary>
	/// Found lazily with FindObjectOfType and cached in the static field.
	/// </summary>
	public static SoundManager Instance {
		get {
			if (instance == null) {
				instance = (SoundManager)FindObjectOfType (typeof(SoundManager));
			}
			return instance;
		}
	}
	
	void Awake ()
	{
		// A second copy destroys its own GameObject, while the first copy survives scene loads.
		if (Instance != this) {
			Destroy (gameObject);
		} else {
			DontDestroyOnLoad (gameObject);
		}
		
		MusicVolume = HutongGames.PlayMaker.FsmVariables.GlobalVariables.GetFsmFloat ("MusicVolume").Value;
		MaxSFXVolume = HutongGames.PlayMaker.FsmVariables.GlobalVariables.GetFsmFloat ("SFXVolume").Value;
		// The found global is kept so mute can set SFX volume to zero and restore the value it had
		// before the mute.
		SFXVolume = HutongGames.PlayMaker.FsmVariables.GlobalVariables.FindFsmFloat ("SFXVolume");

		MainMusicSource.clip = mainMusicTrack;
		MainMusicSource.volume = MusicVolume;

		MenuMusicSource.clip = menuMusicTrack;
		// The menu source starts silent, and CheckMusicSwitch fades it in.
		MenuMusicSource.volume = 0;

		IntroAudioSource.clip = introMusicTrack;
		IntroAudioSource.volume = MusicVolume;
	}
	
	void OnLevelWasLoaded (int level)
	{
		// Makes the next menu fade-in restart the menu track from its beginning.
		resetMenuSong = true;
	}
	
	void Update ()
	{
		if (!setup) {
			setup = true;

			if (playMainTrack) {
				MainMusicSource.Play ();
			} else {
				MenuMusicSource.Play ();
			}
		}

		if (!IntroAudioSource.isPlaying) 
		{
			CheckMusicSwitch ();
		}
		
		if (muteSFX) {
			if (!sfxMuted) {
				// Saves the global only on the first muted frame, so later frames do not overwrite
				// the saved value with zero.
				MaxSFXVolume = SFXVolume.Value;
			}
			sfxMuted = true;
			SFXVolume.Value = 0;
			mainMixer.SetFloat ("sfxVol", -80f);
		} else {
			if (sfxMuted) {
				SFXVolume.Value = MaxSFXVolume;
			}
			sfxMuted = false;
			mainMixer.SetFloat ("sfxVol", 0f);
		}
		
		if (muteMusic) {
			mainMixer.SetFloat ("musicVol", -80f);
		} else {
			
			if (duckMusic) {
				
				float origDuckValue = 0f;
				mainMixer.GetFloat ("musicVol", out origDuckValue);
				
				// Ramps down at 60 dB per second until it reaches duckMusicAmount, so going from 0
				// to -20 takes about a third of a second. A value already below the target, such
				// as -80 right after unmuting, snaps straight to the target.
				if (origDuckValue > duckMusicAmount) {
					origDuckValue -= 60 * Time.deltaTime;
				} else {
					origDuckValue = duckMusicAmount; 
				}
				
				mainMixer.SetFloat ("musicVol", origDuckValue);
				
			} else {
				
				float clearDuckValue = 0f;
				mainMixer.GetFloat ("musicVol", out clearDuckValue);
				
				// Ramps back up at 60 dB per second toward 0, which takes about 1.3 seconds from
				// -80. The last step may overshoot above 0 for one frame before the else branch
				// sets it back to 0.
				if (clearDuckValue < 0) {
					clearDuckValue += 60 * Time.deltaTime;
				} else {
					clearDuckValue = 0f;
				}
				
				mainMixer.SetFloat ("musicVol", clearDuckValue);
				
			}
			
		}
		
	}
	
	/// <summary>
	/// Fades the chosen source up and the other one down at 1 volume unit per second until the
	/// chosen one reaches MusicVolume. It then pins both volumes and pauses the silent source. With
	/// a MusicVolume of 0.8 the fade takes about 0.8 seconds.
	/// </summary>
	void CheckMusicSwitch ()
	{
		if (playMainTrack) {

			if (!MainMusicSource.isPlaying) {
				MainMusicSource.Play ();
			}

			if (MainMusicSource.volume < MusicVolume) {
				MenuMusicSource.volume -= 1 * Time.deltaTime;
				MainMusicSource.volume += 1 * Time.deltaTime;
			} else {
				MainMusicSource.volume = MusicVolume;
				MenuMusicSource.volume = 0;
				MenuMusicSource.Pause ();
			}
			
		} else {

			if (!MenuMusicSource.isPlaying) {
				MenuMusicSource.Play ();
			}
			
			if (MenuMusicSource.volume < MusicVolume) {
				// The menu track restarts from its beginning once per loaded level, as it starts
				// to fade in.
				if (resetMenuSong) {
					resetMenuSong = false;
					MenuMusicSource.clip = menuMusicTrack;
					MenuMusicSource.Stop ();
					MenuMusicSource.Play ();
				}
				MenuMusicSource.volume += 1 * Time.deltaTime;
				MainMusicSource.volume -= 1 * Time.deltaTime;
			} else {
				MainMusicSource.volume = 0;
				MainMusicSource.Pause ();
				MenuMusicSource.volume = MusicVolume;
			}
		}
		
	}
	
}
