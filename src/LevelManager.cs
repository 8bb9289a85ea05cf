/*
 * Keeps the player's level progress and drives the level-select screen. It lives across scene
 * loads. Start caches the level-group buttons and page dots, then starts PlayerPrefsCheckStart,
 * which loads or initialises saved progress and builds the first page through UpdateGroup.
 * UpdateGroup redraws the buttons, arrows, title, dots and one-time banners from currentGroup,
 * fullGameUnlocked and levelGroupsUnlocked. Unlocking a group uses a chain of coroutines: navigate
 * to the group, play the unlock animation, save, then navigate back to the player's own group.
 * Completions and achievements are stored in PlayerPrefs and reported to the social platform once
 * the user is authenticated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using UnityEngine.SocialPlatforms.GameCenter;
using I2.Loc;
using UnityEngine.Analytics;

/// <summary>
/// Progress is held both in these fields and in PlayerPrefs, and every change below writes both, so
/// the two must be kept in step.
/// </summary>
public class LevelManager : MonoBehaviour
{
	/// <summary>
	/// Becomes true when the "FullGame" pref is set at load, or during an in-app unlock sequence;
	/// groups with requiresFullGame stay locked and show the upsell while it is false.
	/// </summary>
	public bool fullGameUnlocked;

	/// <summary>
	/// Level numbers run from 1 and are also used as scene indices by SetLevelCurrent and
	/// LoadLevelAfterDelay.
	/// </summary>
	public int numberOfLevels = 115;
	public int numberOfFreeLevels = 25;

	public int currentLevel = 1;
	public int currentGroup;
	/// <summary>
	/// Count of distinct completed levels; SetLevelComplete only increments it for a level not
	/// already in levelsCompleted.
	/// </summary>
	public int totalLevelsCompleted;

	/// <summary>
	/// Indexed by group; a missing index is treated as locked by IsGroupUnlocked.
	/// </summary>
	public bool[] levelGroupsUnlocked;

	public Color dotActiveColour;
	public Color dotInactiveColour;

	/// <summary>
	/// Each group covers the level numbers firstLevelNumberOfGroup up to firstLevelNumberOfGroup +
	/// numberOfLevelsInGroup - 1; FindCurrentGroup relies on these ranges.
	/// </summary>
	public LevelGroup[] levelGroups;

	public GameObject levelGroupContainer;
	public GameObject buttonsContainer;
    public GameObject levelGroupName;
	public GameObject levelGroupCompletionAmount;
    public GameObject levelSelectButtonLeft;
    public GameObject levelSelectButtonRight;
    public GameObject levelHighlight;

	public Image levelSelectTint;
	public Sprite levelCompleteSprite;
	public Sprite levelIncompleteSprite;
	public Sprite levelLockedSprite;
	public GameObject levelUnlockedPFX;
	public GameObject newPuzzlesPFX;
	public AudioClip levelUnlockedSound;
	public AudioClip newPuzzlesSound;

    public bool levelSelectCanMoveLeft;
    public bool levelSelectCanMoveRight = true;

	public GameObject undoButton;
	public GameObject backButton;
	public GameObject undo1MoveButton;

	public GameObject UnlockSequenceHint;

	public GameObject inputBlocker;

	public GameObject allCompletedObject;

	public Purchasing purchasingManager;

	public GameObject AchievementsButton;

	public GameObject NewTag;

	//Level Select
	public GameObject LevelSelectFireFX;
	public GameObject FullGameUpsell;
	public Image FullGameUpsellBG;
	public GameObject freeLevelsCompleteObj;
	public GameObject premiumAccessObj;

	//Social
	private bool socialAuthenticated = false;

	/// <summary>
	/// The button lists below are parallel: index i in each refers to the same child button of
	/// levelGroupContainer, in sibling order.
	/// </summary>
	private List<Image> dotsImages = new List<Image>();
	private List<Button> levelGroupButtons = new List<Button>();
	private List<GameObject> levelGroupButtonObjects = new List<GameObject>();
	private List<Image> levelGroupButtonBackingImages = new List<Image>();
	private List<GameObject> levelGroupButtonTextObjects = new List<GameObject>();
	private List<GameObject> levelGroupButtonLockedObjects = new List<GameObject>();

	//Level completion tracker
	public int[] levelsCompleted;
	
	//Currently highlighted level
	private GameObject currentHighlight;

	//generic int for counting
	private int count;

	//Full Game Unlock
	private bool IAPUnlockSequenceActive;

	/// <summary>
	/// Caps AuthSocial at two authentication requests per session.
	/// </summary>
	private int authSocialTries;

	//Forced Level Select
	private bool forcedLevelSelect;

	//Text Components
	private GameObject nextUnlockTextObj;
	/// <summary>
	/// Text templates are read once in Start so that later "{0}" replacements always start from the
	/// original template, not from an already-filled string.
	/// </summary>
	private string nextUnlockText;

	/// <summary>
	/// Holds the completion-amount template with its "{0}" placeholder.
	/// </summary>
	private string levelGroupCompletionAmountText;
	private Text levelGroupCompletionAmountTextComponent;

	//FSMs
	PlayMakerFSM HUDFSM;
	PlayMakerFSM LevelSelectFSM;
	PlayMakerFSM SoundManagerFSM;

	//Hints
	SpawnHint undoButtonHint;
	SpawnHint backButtonHint;
	SpawnHint undo1MoveButtonHint;

	SpawnHint introHint;

	/// <summary>
	/// The coroutine runs to its first yield, a 4-second wait, and then returns control, so the
	/// rest of Start fills the button and dot lists before any saved data is applied to them.
	/// </summary>
	void Start()
	{
	    // Keeps this manager and its progress state alive when Application.LoadLevel switches
	    // scenes.
	    DontDestroyOnLoad(this);

		GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
		PlayGamesPlatform.Activate();

		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		undoButtonHint = undoButton.GetComponent<SpawnHint>();
		backButtonHint = backButton.GetComponent<SpawnHint>();
		undo1MoveButtonHint = undo1MoveButton.GetComponent<SpawnHint>();

		// The intro hint is found by name beside the undo button.
		introHint = undoButton.transform.parent.FindChild("IntroHintPos").GetComponent<SpawnHint>();

		HUDFSM = GameObject.Find("HUD").GetComponent<PlayMakerFSM>();
		LevelSelectFSM = GameObject.Find("LevelSelect").GetComponent<PlayMakerFSM>();
		SoundManagerFSM = GameObject.Find("SoundManager").GetComponent<PlayMakerFSM>();

        StartCoroutine(PlayerPrefsCheckStart());

		nextUnlockTextObj = levelGroupContainer.transform.FindChild("NextUnlockText").gameObject;

		// Only children whose names start with "L" are treated as level buttons. Each must have
		// ButtonBacking, LevelNumberText and Lock children, or FindChild returns null and the
		// GetComponent/gameObject access fails.
		foreach (Transform child in levelGroupContainer.transform){
			if (child.name.StartsWith("L")){
				levelGroupButtonObjects.Add(child.gameObject);
				levelGroupButtonBackingImages.Add(child.transform.FindChild("ButtonBacking").GetComponent<Image>());
				levelGroupButtonTextObjects.Add(child.transform.FindChild("LevelNumberText").gameObject);
				levelGroupButtonLockedObjects.Add(child.transform.FindChild("Lock").gameObject);
				levelGroupButtons.Add(child.GetComponent<Button>());
			}
		}

		// Stores the template string separately from the component that will display the filled-in
		// text.
		levelGroupCompletionAmountText = levelGroupCompletionAmount.GetComponent<Text>().text;
		levelGroupCompletionAmountTextComponent = levelGroupCompletionAmount.GetComponent<Text>();

		nextUnlockText = nextUnlockTextObj.GetComponent<Text>().text;

		count = 0;

		// Turns on one dot per level group and hides any extra dots. dotsImages therefore lines up
		// with levelGroups for UpdateDots; with 5 groups and 7 dots, dots 0 to 4 are used and 5
		// and 6 are hidden.
		foreach (Transform child in levelGroupContainer.transform.parent.parent.parent.FindChild("Dots").transform){
			if (count < levelGroups.Length){
				child.gameObject.SetActive(true);
				dotsImages.Add(child.GetComponent<Image>());
			}
			else {
				child.gameObject.SetActive(false);
			}
			count++;
		}
	}

	/********** SOCIAL **********/

	void StartAchievementCheck(){
		// Thresholds are checked on each call; ReportAchievement skips IDs already recorded in
		// PlayerPrefs, so repeated checks report each achievement once.
		if (totalLevelsCompleted >= 15){
			ReportAchievement("ACH_GRAVEYARD");
		}
		if (totalLevelsCompleted >= 25){
			ReportAchievement("ACH_MANSION");
		}
		if (totalLevelsCompleted >= 75){
			ReportAchievement("ACH_CASTLE");
		}              
		if (totalLevelsCompleted >= 40){
			ReportAchievement("ACH_ASYLUM");
		}               
		if (totalLevelsCompleted >= 55){
			ReportAchievement("ACH_CABBIN");
		}
	}

    void CheckAchievementsOfGroupsUnlocked(){
		if (totalLevelsCompleted >= 15){
			ReportAchievement("ACH_GRAVEYARD");
		}
		if (totalLevelsCompleted >= 25){
			ReportAchievement("ACH_MANSION");
		}
		if (totalLevelsCompleted >= 75){
			ReportAchievement("ACH_CASTLE");
		}              
		if (totalLevelsCompleted >= 40){
			ReportAchievement("ACH_ASYLUM");
		}               
		if (totalLevelsCompleted >= 55){
			ReportAchievement("ACH_CABBIN");
		}
	}

    /// <summary>
    /// Does nothing until authentication succeeds. It maps the short key to the platform ID and
    /// then uses that ID as a PlayerPrefs key, which is written only after a successful report. A
    /// failed report is therefore tried again on the next check.
    /// </summary>
    void ReportAchievement(string ID){
		if (!socialAuthenticated)
			return;

		if (ID == "ACH_GRAVEYARD"){
			ID = "YOUR_GRAVEYARD_ACHIEVEMENT_ID";
		}
		if (ID == "ACH_MANSION"){
			ID = "YOUR_MANSION_ACHIEVEMENT_ID";
		}
		if (ID == "ACH_ASYLUM"){
			ID = "YOUR_ASYLUM_ACHIEVEMENT_ID";
		}
		if (ID == "ACH_CABBIN"){
			ID = "YOUR_CABBIN_ACHIEVEMENT_ID";
		}
		if (ID == "ACH_CASTLE"){
			ID = "YOUR_CASTLE_ACHIEVEMENT_ID";
		}

		// The pref is set inside the asynchronous callback, so two calls made before the first
		// reply arrives can both send a report.
		if (!PlayerPrefs.HasKey(ID)){
			Social.ReportProgress(ID, 100, result => {
				if (result == true) { 
					Debug.Log("Reported Achievement: " + ID); 
					PlayerPrefsX.SetBool(ID, true);
				} else { 
					Debug.Log("Failed Report: " + ID); 
				}
			});
		}
	}
	
	public void ShowLeaderboardUI(){
		if (socialAuthenticated)
			Social.ShowAchievementsUI();
	}

	/// <summary>
	/// Requests authentication at most twice per session, and never after a success; the result
	/// arrives in ProcessAuthentication.
	/// </summary>
	public void AuthSocial(){
		if (!socialAuthenticated && authSocialTries < 2){
			Social.localUser.Authenticate(ProcessAuthentication);
			authSocialTries++;
		}
	}

	/// <summary>
	/// Also keeps the achievements button's interactable state in step with the result.
	/// </summary>
	void ProcessAuthentication(bool success) 
	{
	    if (success) {
	    	Debug.Log("Authenticated");
	        socialAuthenticated = true;
			AchievementsButton.GetComponent<Button>().interactable = true;
	    }
	    else {
	    	Debug.Log("Failed to authenticate");
	        socialAuthenticated = false;

			AchievementsButton.GetComponent<Button>().interactable = false;
	    }
	}

	/********** END SOCIAL **********/

	void Update()
    {
		
	}

	/********** SCENE CHANGE / COLOUR CHECK **********/

	public Color CurrentGroupGradientTopColour()
    {
		// Reloads currentLevel from PlayerPrefs before finding the group; the vignette and title
		// getters below use the in-memory value instead.
		currentLevel = PlayerPrefs.GetInt("CurrentLevel");

		return levelGroups[FindCurrentGroup(currentLevel)].gradientColourTop;
	}

	public Color CurrentGroupGradientBottomColour()
    {
		currentLevel = PlayerPrefs.GetInt("CurrentLevel");

		return levelGroups[FindCurrentGroup(currentLevel)].gradientColourBottom;
	}

	/// <summary>
	/// Uses the field as it stands; FindCurrentGroup maps an unknown level to group 0.
	/// </summary>
	public Color CurrentGroupVignetteColour()
    {
		return levelGroups[FindCurrentGroup(currentLevel)].vignetteColour;
	}

	public Color CurrentGroupTitleTextColour()
    {
		return levelGroups[FindCurrentGroup(currentLevel)].titleTextColour;
	}

	/// <summary>
	/// The short pause lets anything triggered in the same frame run before the scene switches.
	/// </summary>
	IEnumerator LoadLevelAfterDelay(int level){
		yield return new WaitForSeconds(0.25f);
		Application.LoadLevel(level);
	}

	/// <summary>
	/// Runs once, 4 seconds after Start. It writes defaults on first run, loads saved progress into
	/// the fields, applies the free-level cap and builds the first level-select page.
	/// </summary>
	IEnumerator PlayerPrefsCheckStart()
	{
		yield return new WaitForSeconds(4f);

		// Default unlock table: group 0 open and every other group locked, sized to the current
		// number of groups.
		bool[] tmpArray = new bool[levelGroups.Length];
		tmpArray[0] = true;

		//First load, set these PlayerPrefs
	    if (!PlayerPrefs.HasKey("FirstLoad"))
	    {
			PlayerPrefsX.SetBool("ShownAllComplete", false);

	    	PlayerPrefsX.SetBool("FirstLoad", true);

	    	// The first-load block runs only when the "FirstLoad" key is missing, so existing
	    	// saves are never reset.
	    	PlayerPrefs.SetInt("CurrentLevel", 1);
			PlayerPrefs.SetInt("CurrentLevelGroup", 0);

			PlayerPrefs.SetInt("TotalLevelsCompleted", 0);

			//Arrays
			PlayerPrefsX.SetIntArray("LevelsCompleted", new int[1]);

			// The completed-levels array starts with a single 0 entry, which matches no level
			// number from 1 up.
			PlayerPrefsX.SetBoolArray("LevelGroupsUnlocked", tmpArray);
	    }

	    //Load stored data
	    currentLevel = PlayerPrefs.GetInt("CurrentLevel");
		currentGroup = FindCurrentGroup(currentLevel);

		totalLevelsCompleted = PlayerPrefs.GetInt("TotalLevelsCompleted");

		levelsCompleted = PlayerPrefsX.GetIntArray("LevelsCompleted");

		if (PlayerPrefsX.GetBool("FullGame")){
			fullGameUnlocked = true;
		}

		// Without the full game, the saved level is clamped to the last free level; for example,
		// level 30 becomes 25.
		if (!fullGameUnlocked && currentLevel > numberOfFreeLevels){
			currentLevel = numberOfFreeLevels;
			PlayerPrefs.SetInt("CurrentLevel", currentLevel);
		}

		// Loads the saved unlock table; it can be shorter than levelGroups if groups were added
		// after the save was made.
		levelGroupsUnlocked = PlayerPrefsX.GetBoolArray("LevelGroupsUnlocked");

		//Resize for legacy support
		if (levelGroupsUnlocked.Length < tmpArray.Length){
			// Array.Resize fills the added slots with false, so newly added groups start locked.
			System.Array.Resize(ref levelGroupsUnlocked, tmpArray.Length);
			
			for (int i = 0; i < tmpArray.Length; ++i){
	    		if (i > levelGroupsUnlocked.Length - 1){
					levelGroupsUnlocked[i] = false;
				}
			}
		}
		
		// A non-zero result means some group has met its requirement but is not yet open, so the
		// new tag is shown; 0 is the "nothing" result.
		if (DoesAnyGroupNeedUnlocking() != 0)
			NewTag.SetActive(true);

		//Init level select
		UpdateGroup();
    }

    /********** LEVEL SELECT **********/

	public void NextLevelGroup(bool left)
    {
		// Clamps to the first and last group. Moving left from group 0 stays at 0, and moving
		// right from the last group stays there.
		if (left)
			currentGroup--;
		else
			currentGroup++;

		// The clamp is applied before UpdateGroup indexes levelGroups with currentGroup.
		if (currentGroup < 0)
			currentGroup = 0;
		else if (currentGroup > levelGroups.Length - 1)
			currentGroup = levelGroups.Length - 1;

		UpdateGroup();
	}

	/// <summary>
	/// Saves the viewed group, then redraws buttons, arrows, title and dots. The order only matters
	/// in that each of these reads currentGroup, which must already be clamped.
	/// </summary>
	void UpdateGroup()
	{
		PlayerPrefs.SetInt("CurrentGroup", currentGroup);

		UpdateLevelGroupButtons();
		UpdateSelectionButtons();
		UpdateLevelGroupName();
		UpdateDots();

		// The fire effect is only animated in or out when its active state differs from the wanted
		// one, so repeated redraws don't retrigger the animation.
		if (levelGroups[currentGroup].isHardLevelGroup && fullGameUnlocked){
			if (!LevelSelectFireFX.activeSelf){
				HUDFSM.gameObject.GetComponent<Animator>().SetTrigger("LevelSelectFireFXIn");
			}
		}
		else if (LevelSelectFireFX.activeSelf){
			HUDFSM.gameObject.GetComponent<Animator>().SetTrigger("LevelSelectFireFXOut");
		}

		// The key includes numberOfLevels, so raising the level count allows the all-complete
		// banner to show again once the new total is reached.
		if (totalLevelsCompleted == numberOfLevels && !PlayerPrefsX.GetBool("ShownAllComplete" + numberOfLevels)){
			GameObject all = Instantiate(allCompletedObject, Vector3.zero, Quaternion.identity) as GameObject;
			all.transform.SetParent(HUDFSM.gameObject.transform);
			PlayerPrefsX.SetBool("ShownAllComplete" + numberOfLevels, true);

			Analytics.CustomEvent("allLevelsComplete", new Dictionary<string, object>{
				{"totalLevelsCompleted", totalLevelsCompleted}
			});
		}
	}

	/// <summary>
	/// Shows the free-levels-complete prompt at most once for each of two cases. The first is all
	/// free levels done (for example, 25 of 25). The second is the player sitting on the last free
	/// level after completing it.
	/// </summary>
	public void CheckToShowFullGameUpsell(){
		if (!fullGameUnlocked){
			if (totalLevelsCompleted == numberOfFreeLevels && !PlayerPrefsX.GetBool("FreeUpsellShownAllComplete")){
				GameObject free = Instantiate(freeLevelsCompleteObj, Vector3.zero, Quaternion.identity) as GameObject;
				free.transform.SetParent(HUDFSM.gameObject.transform);
				int index = free.transform.GetSiblingIndex();
				// Moves the new object three places back in the HUD's child order, so the last
				// three HUD children draw above it.
				free.transform.SetSiblingIndex(index - 3);
				PlayerPrefsX.SetBool("FreeUpsellShownAllComplete", true);
			}
			else if (currentLevel == numberOfFreeLevels && HasPlayerCompletedLevel(currentLevel) && !PlayerPrefsX.GetBool("FreeUpsellShownLastComplete")){
				GameObject free = Instantiate(freeLevelsCompleteObj, Vector3.zero, Quaternion.identity) as GameObject;
				free.transform.SetParent(HUDFSM.gameObject.transform);
				int index = free.transform.GetSiblingIndex();
				free.transform.SetSiblingIndex(index - 3);
				PlayerPrefsX.SetBool("FreeUpsellShownLastComplete", true);
			}
		}
	}

	/// <summary>
	/// Called when the level-select screen opens. It requests store products, jumps to the group of
	/// the current level, attempts sign-in, reports any earned achievements and shows the upsell if
	/// due, then redraws.
	/// </summary>
	public void OpenedLevelSelect()
    {
		purchasingManager.TryRequestProducts();

		currentGroup = FindCurrentGroup(currentLevel);

		// AuthSocial counts toward its two-try limit; the direct Authenticate call below is made
		// whenever the local user is not already authenticated.
		AuthSocial();

		if (Social.localUser.authenticated){
			AchievementsButton.GetComponent<Button>().interactable = true;
		}
		else {
			AchievementsButton.GetComponent<Button>().interactable = false;
			Social.localUser.Authenticate(ProcessAuthentication);
		}

		CheckAchievementsOfGroupsUnlocked();

		CheckToShowFullGameUpsell();

		UpdateGroup();

		NewTag.SetActive(false);
	}

	/// <summary>
	/// Sets a flag that the next UpdateLevelGroupButtons call copies onto every unlocked button and
	/// then clears.
	/// </summary>
	public void ForcedLevelSelect(){
		forcedLevelSelect = true;

		currentGroup = FindCurrentGroup(currentLevel);
		CheckToShowFullGameUpsell();
		UpdateGroup();
	}

	/// <summary>
	/// Return codes: 0 means the next level can be played. 1 means the next level is done but the
	/// current one is not. 2 means there is no next level, or its group is locked. For example,
	/// with 115 levels and currentLevel 115, the next level is 116 and the result is 2.
	/// </summary>
	public int IsNextLevelPlayable(){
		int tmpLevel = currentLevel + 1;

		if (tmpLevel > numberOfLevels)
			return 2;

		if (HasPlayerCompletedLevel(tmpLevel)){
			if (HasPlayerCompletedLevel(currentLevel)){
				return 0;
			}
			return 1;
		}

		if (!IsGroupUnlocked(FindCurrentGroup(tmpLevel))){
			return 2;
		}

		return 0;
	}

	public int DoesAnyGroupNeedUnlocking(){
		// Returns the lowest-index group that is still locked, has reached its
		// levelsNeededForUnlock, and either needs no full game or has it.
		for (int i = 0; i < levelGroups.Length; ++i){
			//check if group isn't unlocked yet
			if (!IsGroupUnlocked(i) && totalLevelsCompleted >= levelGroups[i].levelsNeededForUnlock){
				if (levelGroups[i].requiresFullGame){
					if (fullGameUnlocked){
						return i;
					}
				}
				else { //doesn't require full game
					return i;
				}
			}
		}

		// 0 doubles as "none found", so group 0 is never reported as needing unlock; the callers
		// treat 0 as nothing to do.
		return 0;
	}

	/// <summary>
	/// Scans for the index, so an ID outside the saved table returns false rather than throwing.
	/// </summary>
	public bool IsGroupUnlocked(int groupID){
		for (int j = 0; j < levelGroupsUnlocked.Length; ++j){
			if (groupID == j){
				if (levelGroupsUnlocked[j]){
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Hides the select buttons and blocks input, then animates across to the target group before
	/// unlocking it. NavigateToMyGroup, at the end of the chain, re-enables input.
	/// </summary>
	public void UnlockNewLevelGroup(){
		int groupIDToUnlock = DoesAnyGroupNeedUnlocking();

		// 0 is the "nothing to unlock" result from DoesAnyGroupNeedUnlocking.
		if (groupIDToUnlock == 0)
			return;

		buttonsContainer.SetActive(false);
		inputBlocker.SetActive(true);
		LevelSelectFSM.FsmVariables.GetFsmBool("SelectInputDisabled").Value = true;

		Analytics.CustomEvent("levelGroupUnlocked", new Dictionary<string, object>{
			{"levelGroupName", levelGroups[groupIDToUnlock].levelGroupName}
		});

		// The direction to page is chosen by comparing the target with the group on screen; an
		// equal target unlocks in place.
		if (groupIDToUnlock > currentGroup){
			StartCoroutine(NavigateToUnlockedGroupRight(groupIDToUnlock, 0.6f, 1f));
		}
		else if (groupIDToUnlock < currentGroup){
			StartCoroutine(NavigateToUnlockedGroupLeft(groupIDToUnlock, 0.6f, 1f));
		}
		else if (groupIDToUnlock == currentGroup){
			StartCoroutine(UnlockLevelGraphics(groupIDToUnlock, 0.075f, 0.6f));
		}
	}

	/// <summary>
	/// Used after a purchase. The flag stops a second sequence from starting until
	/// UnlockLevelGraphics clears it, and while it is set UpdateLevelGroupButtons keeps the upsell
	/// hidden.
	/// </summary>
	public void ForceUnlockNewLevelGroup(int groupID){
		if (IAPUnlockSequenceActive)
			return;

		IAPUnlockSequenceActive = true;

		premiumAccessObj.SetActive(true);

		buttonsContainer.SetActive(false);
		inputBlocker.SetActive(true);
		LevelSelectFSM.FsmVariables.GetFsmBool("SelectInputDisabled").Value = true;

		Analytics.CustomEvent("levelGroupUnlocked", new Dictionary<string, object>{
			{"levelGroupName", levelGroups[groupID].levelGroupName}
		});

		if (groupID > currentGroup){
			StartCoroutine(NavigateToUnlockedGroupRightAndFullGame(groupID, 0.6f, 1f));
		}
		else if (groupID < currentGroup){
			StartCoroutine(NavigateToUnlockedGroupLeftAndFullGame(groupID, 0.6f, 1f));
		}
		else if (groupID == currentGroup){
			// Set before the unlock animation when no paging is needed; the navigation coroutines
			// set it when they reach the target.
			fullGameUnlocked = true;
			StartCoroutine(UnlockLevelGraphics(groupID, 0.075f, 0.6f));
		}
	}

	/// <summary>
	/// Plays the unlock animation one button at a time, then saves the group as unlocked and
	/// returns to the player's group. The temporary AudioSource is created here and destroyed at
	/// the end.
	/// </summary>
	IEnumerator UnlockLevelGraphics(int groupID, float delay, float startDelay){
		yield return new WaitForSeconds(startDelay);

		SoundManagerFSM.SendEvent("SOUND_ToggleDuckMusic");

		// Uses half the global SFX volume for the per-button chime.
		var volume = PlayMakerGlobals.Instance.Variables.GetFsmFloat("SFXVolume").Value;
		volume /= 2;

		var source = new GameObject().AddComponent<AudioSource>();

		float pitch = 0.8f;

		// Runs once per level in the target group and stops early if a cached button slot is
		// missing.
		for (int i = 0; i < levelGroups[groupID].numberOfLevelsInGroup; ++i){
			if (levelGroupButtonObjects[i] == null)
				break;

			var buttonBackingImage = levelGroupButtonBackingImages[i];
			var buttonTextObj = levelGroupButtonTextObjects[i];
			var lockedObj = levelGroupButtonLockedObjects[i];

			// Level numbers are worked out from currentGroup, which the navigation coroutines are
			// expected to have moved onto groupID by this point.
			int theLevelNum = levelGroups[currentGroup].firstLevelNumberOfGroup + i;

			lockedObj.SetActive(false);
			levelGroupButtons[i].interactable = true;
			buttonTextObj.SetActive(true);
			buttonTextObj.GetComponent<Text>().text = theLevelNum.ToString();
			buttonTextObj.transform.parent.GetComponentInChildren<LoadLevel>().LevelToLoadNum = theLevelNum;

			buttonBackingImage.sprite = levelIncompleteSprite;

			GameObject pfx = Instantiate(levelUnlockedPFX, Vector3.zero, Quaternion.identity) as GameObject;
			pfx.transform.SetParent(buttonTextObj.transform.parent);
			pfx.transform.localPosition = buttonTextObj.transform.localPosition;

			// The pitch starts at 0.8 and rises 0.025 for each button, so the tenth button gets
			// 1.025.
			source.PlayOneShot(levelUnlockedSound);
			source.volume = volume;
			source.pitch = pitch;
			pitch += 0.025f;

			yield return new WaitForSeconds(delay);
		}

		// The unlock is saved only after every button has been animated.
		HUDFSM.SendEvent("UnlockSequenceComplete");

		// Clearing the IAP flag here lets ForceUnlockNewLevelGroup run again.
		levelGroupsUnlocked[groupID] = true;
		PlayerPrefsX.SetBoolArray("LevelGroupsUnlocked", levelGroupsUnlocked);

		IAPUnlockSequenceActive = false;

		// Waits a fifth of the chime's length before the celebration effect.
		yield return new WaitForSeconds(levelUnlockedSound.length / 5);

		GameObject pfxUnlocked = Instantiate(newPuzzlesPFX, Vector3.zero, Quaternion.identity) as GameObject;
		pfxUnlocked.transform.SetParent(levelGroupContainer.transform.parent);
		pfxUnlocked.transform.localPosition = levelGroupContainer.transform.localPosition;

		source.Stop();
		source.pitch = 1f;
		source.PlayOneShot(newPuzzlesSound);

		StartAchievementCheck();

		// Music is unducked 2.8 seconds before the fanfare ends.
		yield return new WaitForSeconds(newPuzzlesSound.length - 2.8f);

		SoundManagerFSM.SendEvent("SOUND_ToggleDuckMusic");

		// Starts the return to the current level's group, which also restores input.
		StartCoroutine(NavigateToMyGroup(0.6f, 1f));

		// The temporary AudioSource object is removed once the fanfare has had time to finish.
		yield return new WaitForSeconds(newPuzzlesSound.length);
		if (source != null && source.gameObject != null){
			Destroy(source.gameObject);
		}
	}

	/// <summary>
	/// Raises alpha by 1 per second, so the fade takes about one second; the final assignment
	/// clamps any overshoot to exactly 1.
	/// </summary>
	IEnumerator FadeInSelectButtons(CanvasGroup buttonsCanvas){
		buttonsCanvas.alpha = 0;
		while (buttonsCanvas.alpha < 1){
			buttonsCanvas.alpha += 1 * Time.deltaTime;
			yield return null;
		}
		buttonsCanvas.alpha = 1;

	}

	/// <summary>
	/// Pages right once per group, stopping after group 3, with delay seconds between steps.
	/// </summary>
	IEnumerator NavigateAndUpsellPremium(float delay, float startDelay){
		yield return new WaitForSeconds(startDelay);
		for (int i = currentGroup + 1; i < levelGroups.Length; ++i){
			LevelSelectFSM.SendEvent("ForceGroupRightButton");
			yield return new WaitForSeconds(delay);
			if (i == 3)
				break;
		}
	}

	/// <summary>
	/// Sends one right-page event per group between the current group and the target; from group 1
	/// to group 3 that is two events. fullGameUnlocked is set when the target step is reached.
	/// </summary>
	IEnumerator NavigateToUnlockedGroupRightAndFullGame(int groupID, float delay, float startDelay){
		yield return new WaitForSeconds(startDelay);
		for (int i = currentGroup + 1; i < levelGroups.Length; ++i){
			if (i == groupID){
				fullGameUnlocked = true;
			}
			LevelSelectFSM.SendEvent("ForceGroupRightButton");
			yield return new WaitForSeconds(delay);
			if (i == groupID)
				break;
		}
		StartCoroutine(UnlockLevelGraphics(groupID, 0.075f, 0.6f));
	}

	/// <summary>
	/// Same stepping as above, without changing fullGameUnlocked.
	/// </summary>
	IEnumerator NavigateToUnlockedGroupRight(int groupID, float delay, float startDelay){
		yield return new WaitForSeconds(startDelay);
		for (int i = currentGroup + 1; i < levelGroups.Length; ++i){
			LevelSelectFSM.SendEvent("ForceGroupRightButton");
			yield return new WaitForSeconds(delay);
			if (i == groupID)
				break;
		}
		StartCoroutine(UnlockLevelGraphics(groupID, 0.075f, 0.6f));
	}

	IEnumerator NavigateToUnlockedGroupLeftAndFullGame(int groupID, float delay, float startDelay){
		yield return new WaitForSeconds(startDelay);
		for (int i = currentGroup - 1; i < levelGroups.Length; --i){
			if (i == groupID){
				fullGameUnlocked = true;
			}
			LevelSelectFSM.SendEvent("ForceGroupLeftButton");
			yield return new WaitForSeconds(delay);
			if (i == groupID)
				break;
		}
		fullGameUnlocked = true;
		StartCoroutine(UnlockLevelGraphics(groupID, 0.075f, 0.6f));
	}

	/// <summary>
	/// Pages left one group per event until the loop index reaches groupID, then unlocks.
	/// </summary>
	IEnumerator NavigateToUnlockedGroupLeft(int groupID, float delay, float startDelay){
		yield return new WaitForSeconds(startDelay);
		for (int i = currentGroup - 1; i < levelGroups.Length; --i){
			LevelSelectFSM.SendEvent("ForceGroupLeftButton");
			yield return new WaitForSeconds(delay);
			if (i == groupID)
				break;
		}
		StartCoroutine(UnlockLevelGraphics(groupID, 0.075f, 0.6f));
	}

	/// <summary>
	/// The target group is read from currentLevel before the wait. The coroutine pages back to it,
	/// fades the select buttons in and shows the one-time unlock hint. It then clears the input
	/// lock set when the unlock began.
	/// </summary>
	IEnumerator NavigateToMyGroup(float delay, float startDelay){
		int groupID = FindCurrentGroup(currentLevel);
		yield return new WaitForSeconds(startDelay);
		if (groupID < currentGroup){
			for (int i = currentGroup - 1; i < levelGroups.Length; --i){
				LevelSelectFSM.SendEvent("ForceGroupLeftButton");
				yield return new WaitForSeconds(delay);
				if (i == groupID)
					break;
			}
		}
		else if (groupID > currentGroup){
			for (int i = currentGroup + 1; i < levelGroups.Length; ++i){
				LevelSelectFSM.SendEvent("ForceGroupRightButton");
				yield return new WaitForSeconds(delay);
				if (i == groupID)
					break;
			}
		}

		StartCoroutine(FadeInSelectButtons(buttonsContainer.GetComponent<CanvasGroup>()));
		yield return new WaitForSeconds(0.25f);

		// The hint is shown once, on the first completed unlock, and is placed at the HintPosition
		// marker.
		if (!PlayerPrefs.HasKey("UnlockSequenceHintShown")){
			PlayerPrefsX.SetBool("UnlockSequenceHintShown", true);
			GameObject obj = Instantiate(UnlockSequenceHint, Vector3.zero, Quaternion.identity) as GameObject;
			obj.transform.SetParent(buttonsContainer.transform.parent);
			obj.transform.position = buttonsContainer.transform.parent.FindChild("HintPosition").position;
		}

		// Input is restored only after paging and the fade have started, so taps during the
		// animation are ignored.
		LevelSelectFSM.FsmVariables.GetFsmBool("SelectInputDisabled").Value = false;
		buttonsContainer.SetActive(true);
		inputBlocker.SetActive(false);
	}

	/// <summary>
	/// The group name is a localisation term, so the displayed title follows the current language.
	/// </summary>
	void UpdateLevelGroupName()
    {
        levelGroupName.GetComponent<Localize>().SetTerm(levelGroups[currentGroup].levelGroupName, null);
    }

	/// <summary>
	/// Ignores levels already recorded. For a new level it appends to the array, saves it,
	/// increments and saves the total, checks achievements and submits the total to the
	/// leaderboard. For example, [0, 3] plus level 5 becomes [0, 3, 5] with a total of 2.
	/// </summary>
	public void SetLevelComplete(int level){
		//Don't add it again if it was already completed
		for (int i = 0; i < levelsCompleted.Length; ++i){
			if (levelsCompleted[i] == level){
				return;
			}
		}

		// The array grows by one per completion and is rewritten to PlayerPrefs in full each time.
		System.Array.Resize(ref levelsCompleted, levelsCompleted.Length + 1);
		levelsCompleted[levelsCompleted.Length - 1] = level;
		PlayerPrefsX.SetIntArray("LevelsCompleted", levelsCompleted);
		totalLevelsCompleted++;
		PlayerPrefs.SetInt("TotalLevelsCompleted", totalLevelsCompleted);

		CheckAchievementsOfGroupsUnlocked();

		//Social
		if (socialAuthenticated)
			Social.ReportScore(totalLevelsCompleted, "YOUR_LEADERBOARD_ID", HighScoreCheck);
	}

	/// <summary>
	/// Callback for the leaderboard submission; it only logs the result.
	/// </summary>
	static void HighScoreCheck(bool result)
	{
		if (result)
			Debug.Log("Score submission successful");
		else
			Debug.Log("Score submission failed");
	}

	/// <summary>
	/// The loaded scene's index is taken as the level number and saved as the current level.
	/// </summary>
	public void SetLevelCurrent()
	{
		PlayerPrefs.SetInt("CurrentLevel", Application.loadedLevel);
		currentLevel = Application.loadedLevel;

		// At most one hint is attempted per call; if two hints share a level, only the first in
		// this order is tried.
		if (currentLevel == undoButtonHint.levelToShowAt){
			undoButtonHint.TrySpawnHint();
		}
		else if (currentLevel == backButtonHint.levelToShowAt) {
			backButtonHint.TrySpawnHint();
		}
		else if (currentLevel == undo1MoveButtonHint.levelToShowAt){
			undo1MoveButtonHint.TrySpawnHint();
		}
		else if (currentLevel == introHint.levelToShowAt){
			introHint.TrySpawnHint();
		}
	}

	/// <summary>
	/// Rebuilds the page for currentGroup: upsell, unlock countdown, each button's locked or
	/// playable state, the highlight on the current level and the completion count.
	/// </summary>
	void UpdateLevelGroupButtons()
	{
		Destroy(currentHighlight);

		// The upsell background takes the bottom gradient colour of the saved current level's
		// group but keeps its own alpha.
		if (levelGroups[currentGroup].requiresFullGame && !fullGameUnlocked && !IAPUnlockSequenceActive){
			FullGameUpsell.SetActive(true);
			var currentAlpha = FullGameUpsellBG.color.a;
			var tmpFullGameBGColour = CurrentGroupGradientBottomColour();
			tmpFullGameBGColour.a = currentAlpha;
			FullGameUpsellBG.color = tmpFullGameBGColour;
		}
		else {
			FullGameUpsell.SetActive(false);
		}

		//Update the unlock tag
		if (currentGroup <= 3 && IAPUnlockSequenceActive){
			// During a purchase unlock the countdown is hidden on the first four groups.
			nextUnlockTextObj.SetActive(false);
		}
		else {
			// Levels still needed; for example, 40 needed minus 33 done gives 7. It is shown only
			// for locked groups that can still be opened by playing.
			int diff = levelGroups[currentGroup].levelsNeededForUnlock - totalLevelsCompleted;
			if (levelGroupsUnlocked[currentGroup] ||
			    diff <= 0 ||
			    (levelGroups[currentGroup].requiresFullGame && !fullGameUnlocked))
			{
				nextUnlockTextObj.SetActive(false);
			}
			else if (diff > 0){
				nextUnlockTextObj.SetActive(true);
				// Counts above 1 fill the "{0}" template; exactly 1 switches to the singular
				// localisation term.
				if (diff > 1){
					nextUnlockTextObj.GetComponent<Text>().text = nextUnlockText.Replace("{0}", diff.ToString());
				}
				else {
					//singular
					nextUnlockTextObj.GetComponent<Localize>().SetTerm("LEVEL_GROUP_UNLOCK_SINGULAR", null);
				}
			}
		}

		//Set up all the level buttons
		int groupCompletedAmount = 0;
		
		// Button numbering starts at 1; slots beyond the group's size are hidden. This uses the
		// shared count field, which FindCurrentGroup also resets, so nothing in this loop may call
		// it.
		count = 1;
		foreach (GameObject child in levelGroupButtonObjects)
		{
			// A group of 10 shown with 15 cached buttons leaves buttons 11 to 15 hidden.
			if (count > levelGroups[currentGroup].numberOfLevelsInGroup){
				child.SetActive(false);
			}
			else {
				child.SetActive(true);

				var buttonBackingImage = levelGroupButtonBackingImages[count - 1];
				var buttonTextObj = levelGroupButtonTextObjects[count - 1];
				var lockedObj = levelGroupButtonLockedObjects[count - 1];
				var buttonLoadLevel = child.transform.GetComponent<LoadLevel>();

				// Group starting at 26: button 1 is level 26 and button 4 is level 29.
				int theLevelNum = levelGroups[currentGroup].firstLevelNumberOfGroup + count - 1;

				//level is locked, prepare lock functionality
				if (!levelGroupsUnlocked[currentGroup] ||
				    (levelGroups[currentGroup].requiresFullGame && !fullGameUnlocked))
				{
					levelGroupCompletionAmount.transform.gameObject.SetActive(false);

					buttonBackingImage.sprite = levelLockedSprite;

					buttonTextObj.SetActive(false);
					lockedObj.SetActive(true);

					levelGroupButtons[count - 1].interactable = false;
				}
				else {
					// Highlights the current level's button. The earlier Destroy at the top
					// already removed any highlight from a previous redraw.
					if (theLevelNum == currentLevel){
						if (currentHighlight != null){
							Destroy(currentHighlight);
						}

						currentHighlight = (GameObject)Instantiate(levelHighlight);
						currentHighlight.transform.SetParent(child.transform, false);

						// Tapping the current level doesn't reload its scene, except for the final
						// level.
						buttonLoadLevel.DoesNotNeedToLoad = currentLevel != numberOfLevels;
					}
					else {
						buttonLoadLevel.DoesNotNeedToLoad = false;
					}
					buttonLoadLevel.LevelToLoadNum = theLevelNum;
					// Set only on the rebuild right after ForcedLevelSelect, whose flag is
					// cleared at the end of this method; every other rebuild turns it off.
					buttonLoadLevel.SetLevelInsteadOfLoad = forcedLevelSelect;

					lockedObj.SetActive(false);
					levelGroupButtons[count - 1].interactable = true;

					buttonTextObj.SetActive(true);
					buttonTextObj.GetComponent<Text>().text = theLevelNum.ToString();

					if (HasPlayerCompletedLevel(theLevelNum))
					{
						buttonBackingImage.sprite = levelCompleteSprite;
						groupCompletedAmount++;
					}
					else
					{
						buttonBackingImage.sprite = levelIncompleteSprite;
					}

					// The count only rises as buttons are processed, so the completion label ends
					// up visible if any level in the group is done.
					if (groupCompletedAmount > 0){
						levelGroupCompletionAmount.transform.gameObject.SetActive(true);
					}
					else {
						levelGroupCompletionAmount.transform.gameObject.SetActive(false);
					}
				}

				count = count + 1;
			}
		}

		// Fills the template with done/size, for example "4/15".
		levelGroupCompletionAmountTextComponent.text = levelGroupCompletionAmountText.Replace("{0}", groupCompletedAmount + "/" + levelGroups[currentGroup].numberOfLevelsInGroup);

		// Clears the forced flag so only this one redraw uses SetLevelInsteadOfLoad.
		forcedLevelSelect = false;
	}

	/// <summary>
	/// Colours one dot active and the rest inactive; this relies on dotsImages having one entry per
	/// group, as built in Start.
	/// </summary>
	void UpdateDots()
	{
		for (int j = 0; j < levelGroups.Length; ++j){
			if (j == currentGroup){
				dotsImages[j].color = dotActiveColour;
			}
			else {
				dotsImages[j].color = dotInactiveColour;
			}
		}
	}

	/// <summary>
	/// Linear search of the saved completions.
	/// </summary>
	public bool HasPlayerCompletedLevel(int level){
		for (int i = 0; i < levelsCompleted.Length; ++i){
			if (levelsCompleted[i] == level){
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Walks each group's level range and returns the index of the group containing the level. With
	/// groups 1–15 and 16–25, level 20 returns 1. Any level outside every range returns 0.
	/// </summary>
	int FindCurrentGroup(int level){
		// This reuses the shared count field as the group index.
		count = 0;
		foreach(LevelGroup levelGroup in levelGroups){
			for (int j = levelGroup.firstLevelNumberOfGroup; j < levelGroup.firstLevelNumberOfGroup + levelGroup.numberOfLevelsInGroup; ++j){
				if (j == level){
					return count;
				}
			}
			count++;
		}

		return 0;
	}

    /// <summary>
    /// Hides the arrow at either end and mirrors the same limits into the level-select FSM's
    /// CanMoveLeft and CanMoveRight flags.
    /// </summary>
    void UpdateSelectionButtons()
    {
        // Group 0 is checked first, so with a single group the right arrow stays visible.
        if (currentGroup == 0)
        {
            levelSelectButtonLeft.gameObject.SetActive(false);
            levelSelectButtonRight.gameObject.SetActive(true);

            LevelSelectFSM.FsmVariables.GetFsmBool("CanMoveLeft").Value = false;
            LevelSelectFSM.FsmVariables.GetFsmBool("CanMoveRight").Value = true;
        }
        else if (currentGroup == levelGroups.Length - 1)
        {
            LevelSelectFSM.FsmVariables.GetFsmBool("CanMoveLeft").Value = true;
            LevelSelectFSM.FsmVariables.GetFsmBool("CanMoveRight").Value = false;

            levelSelectButtonLeft.gameObject.SetActive(true);
            levelSelectButtonRight.gameObject.SetActive(false);
        }
        else
        {
            LevelSelectFSM.FsmVariables.GetFsmBool("CanMoveLeft").Value = true;
            LevelSelectFSM.FsmVariables.GetFsmBool("CanMoveRight").Value = true;

            levelSelectButtonLeft.gameObject.SetActive(true);
            levelSelectButtonRight.gameObject.SetActive(true);
        }
    }
}
