using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(HandleSelectableOuterHitbox))]
[RequireComponent(typeof(RectTransform))]
public class OptionsMenu : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {
	
	public Sounds sounds;

	public RectTransform container;
	public CanvasGroup menu, buttons;

	public RectTransform[] topLevelMenu, settingsMenu, progressMenu, clearProgressMenu, aboutMenu;
	public CanvasGroup achievementsHeader;
	public Button openAchievements;
	public GameObject openAchievementsLoading;
	public CanvasGroup settingsHeader;
	public Button openSettings;
	public CanvasGroup aboutHeader;
	public Button openAbout;
	public CanvasGroup progressHeader;
	public Button openProgress;
	public CanvasGroup saveAndQuitHeader;
	public Button saveAndQuit;

	public CanvasGroup settings;
	public LayoutMenu settingsLayout;
	public Toggle toggleFullScreen, allowPortrait;
	public Slider musicVolume, soundsVolume;

	public CanvasGroup progressOptions;
	public LayoutMenu progressLayout;
	public Button openClearProgress;
	public CanvasGroup clearProgress;
	public Button yesClearProgress, noClearProgress;
	public CanvasGroup otherProgressOptions;
	public Toggle cloudSave;
	public GameObject cloudSaveBox, cloudSaveLoading;
	public Toggle unlockAllLevels;
	public Button switchProfile;

	public CanvasGroup about;
	public LayoutMenu aboutLayout;
	public Button moreGames, rateTheGame, credits;
	public ConnectionLine aboutToSettings, aboutToProgress;

	public Achievements achievements;
	public LevelSelect levelSelect;

	public string googlePlayId, iTunesId;
	
	Dictionary<CanvasGroup, Coroutine> groupActiveInactiveTransitions = new Dictionary<CanvasGroup, Coroutine>();
	IEnumerator centerOnTransition;

	protected new AudioSource audio;
	Config config;
	FatController controller;
	Profiles profiles;
	protected Progress progress;
	IEnumerator saveConfig;
	HandleSelectableOuterHitbox handleSelectableOuterHitbox;
	

	protected virtual void Awake() {
		handleSelectableOuterHitbox = GetComponent<HandleSelectableOuterHitbox>();
		
		if (!achievements.IsSupported()) {
			openAchievements.gameObject.SetActive(false);
		}
		else {
			aboutToSettings.gameObject.SetActive(false);
		}

		if (!Application.isMobilePlatform || SystemInfo.deviceModel.Contains("iPad")) {
			allowPortrait.gameObject.SetActive(false);
		}

		if (Application.isMobilePlatform) {
			toggleFullScreen.gameObject.SetActive(false);
			saveAndQuit.gameObject.SetActive(false);
		}
		else {
			aboutToProgress.gameObject.SetActive(false);
		}

		if (Application.platform != RuntimePlatform.Android) {
			cloudSave.gameObject.SetActive(false);
		}

		if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer) {
			rateTheGame.gameObject.SetActive(false);
		}

		if (!openAchievements.gameObject.activeSelf) {
			settingsLayout.rotationAtCenter = 220;
			aboutLayout.rotationAtCenter = -40;
		}

		if (!saveAndQuit.gameObject.activeSelf) {
			aboutLayout.rotationAtCenter = 35;
			progressLayout.rotationAtCenter = 105;
		}

		if (!openAchievements.gameObject.activeSelf && !saveAndQuit.gameObject.activeSelf) {
			aboutLayout.rotationAtCenter = -13;
		}
	}

	void Start() {
		audio = GetComponent<AudioSource>();
		config = FindObjectOfType<Config>();
		controller = FindObjectOfType<FatController>();
		profiles = FindObjectOfType<Profiles>();
		progress = FindObjectOfType<Progress>();
		
		foreach (var line in GetComponentsInChildren<ConnectionLine>()) {
			if (!line.start.gameObject.activeSelf || !line.end.gameObject.activeSelf) {
				line.gameObject.SetActive(false);
			}
			else {
				line.Layout();
			}
		}
		
		if (progress.Loaded) {
			Setup();
		}
		else {
			StartCoroutine(SetupWhenReady());
		}
	}

	IEnumerator SetupWhenReady() {
		while (!progress.Loaded) {
			yield return null;
		}
		
		Setup();
	}

	protected virtual void Setup() {
		allowPortrait.onValueChanged.RemoveListener(SetAllowPortraitTo);
		cloudSave.onValueChanged.RemoveListener(SetCloudSaveTo);
		toggleFullScreen.onValueChanged.RemoveListener(SetFullScreenTo);
		unlockAllLevels.onValueChanged.RemoveListener(SetUnlockAllLevelsTo);
		musicVolume.onValueChanged.RemoveListener(SetMusicVolumeTo);
		soundsVolume.onValueChanged.RemoveListener(SetSoundsVolumeTo);

		allowPortrait.isOn = config.AllowPortrait;
		toggleFullScreen.isOn = Screen.fullScreen;
		unlockAllLevels.isOn = progress.UnlockAllLevels;
		musicVolume.value = config.MusicVolume;
		soundsVolume.value = config.SoundsVolume;

		allowPortrait.onValueChanged.AddListener(SetAllowPortraitTo);
		cloudSave.onValueChanged.AddListener(SetCloudSaveTo);
		toggleFullScreen.onValueChanged.AddListener(SetFullScreenTo);
		unlockAllLevels.onValueChanged.AddListener(SetUnlockAllLevelsTo);
		musicVolume.onValueChanged.AddListener(SetMusicVolumeTo);
		soundsVolume.onValueChanged.AddListener(SetSoundsVolumeTo);
	}

	protected virtual void OnEnable() {
		openAchievementsLoading.SetActive(false);
		cloudSaveBox.SetActive(true);
		cloudSaveLoading.SetActive(false);

		openAchievements.onClick.AddListener(OpenAchievements);
		openSettings.onClick.AddListener(OpenOrCloseSettings);
		openAbout.onClick.AddListener(OpenOrCloseAbout);
		openProgress.onClick.AddListener(OpenOrCloseProgress);
		saveAndQuit.onClick.AddListener(SaveAndQuit);
		openClearProgress.onClick.AddListener(OpenOrCloseClearProgress);

		allowPortrait.onValueChanged.AddListener(SetAllowPortraitTo);
		cloudSave.onValueChanged.AddListener(SetCloudSaveTo);
		toggleFullScreen.onValueChanged.AddListener(SetFullScreenTo);
		unlockAllLevels.onValueChanged.AddListener(SetUnlockAllLevelsTo);
		switchProfile.onClick.AddListener(SwitchProfile);
		musicVolume.onValueChanged.AddListener(SetMusicVolumeTo);
		soundsVolume.onValueChanged.AddListener(SetSoundsVolumeTo);
		yesClearProgress.onClick.AddListener(ClearProgress);
		noClearProgress.onClick.AddListener(CloseClearProgress);
		moreGames.onClick.AddListener(OpenMoreGames);
		rateTheGame.onClick.AddListener(OpenRateTheGame);
		credits.onClick.AddListener(ShowCredits);

		SetGroupActive(achievementsHeader, 0);
		SetGroupActive(settingsHeader, 0);
		SetGroupActive(aboutHeader, 0);
		SetGroupActive(progressHeader, 0);
		SetGroupActive(saveAndQuitHeader, 0);
		SetGroupInactive(settings, 0);
		SetGroupInactive(progressOptions, 0);
		SetGroupInactive(clearProgress, 0);
		SetGroupInactive(otherProgressOptions, 0);
		SetGroupInactive(about, 0);
		CenterOn(topLevelMenu, 0);

		StartCoroutine(LayoutConnectionLines(GetComponentsInChildren<ConnectionLine>()));
		StartCoroutine(UpdateFullScreenState());
	}

	protected virtual void OnDisable() {
		openAchievements.onClick.RemoveListener(OpenAchievements);
		openSettings.onClick.RemoveListener(OpenOrCloseSettings);
		openAbout.onClick.RemoveListener(OpenOrCloseAbout);
		openProgress.onClick.RemoveListener(OpenOrCloseProgress);
		saveAndQuit.onClick.RemoveListener(SaveAndQuit);
		openClearProgress.onClick.RemoveListener(OpenOrCloseClearProgress);

		allowPortrait.onValueChanged.RemoveListener(SetAllowPortraitTo);
		cloudSave.onValueChanged.RemoveListener(SetCloudSaveTo);
		toggleFullScreen.onValueChanged.RemoveListener(SetFullScreenTo);
		unlockAllLevels.onValueChanged.RemoveListener(SetUnlockAllLevelsTo);
		switchProfile.onClick.RemoveListener(SwitchProfile);
		musicVolume.onValueChanged.RemoveListener(SetMusicVolumeTo);
		soundsVolume.onValueChanged.RemoveListener(SetSoundsVolumeTo);
		yesClearProgress.onClick.RemoveListener(ClearProgress);
		noClearProgress.onClick.RemoveListener(CloseClearProgress);
		moreGames.onClick.RemoveListener(OpenMoreGames);
		rateTheGame.onClick.RemoveListener(OpenRateTheGame);
		credits.onClick.RemoveListener(ShowCredits);
	}

	void Update() {
		if (levelSelect.ui.menu.interactable && Input.GetButtonDown("Cancel")) {
			CloseSubmenu();
		}
	}

	protected IEnumerator LayoutConnectionLines(ConnectionLine[] lines) {
		yield return null;
		yield return new WaitForEndOfFrame();
		foreach (var line in lines) {
			line.Layout();
		}
	}

	Vector2 GetButtonsCenter(RectTransform[] rects) {
		var center = Vector2.zero;
		var numActive = 0;

		foreach (var rect in rects) {
			if (rect.gameObject.activeSelf) {
				center += rect.anchoredPosition;
				numActive ++;
			}
		}

		if (numActive > 0) {
			center /= numActive;
		}

		return center;
	}

	protected void CenterOn(RectTransform[] buttons, float duration = 1) {
		var position = -GetButtonsCenter(buttons);

		if (centerOnTransition != null) {
			StopCoroutine(centerOnTransition);
		}

		if (duration > 0) {
			StartCoroutine(centerOnTransition = CenterOnTransition(position, duration));
		}
		else {
			CenterOnImmediately(position);
		}
	}

	IEnumerator CenterOnTransition(Vector2 position, float duration) {
		var initialAnchoredPosition = container.anchoredPosition;
		var finalAnchoredPosition = position;

		float elapsed = 0;
		while (elapsed < duration) {
			elapsed += Time.unscaledDeltaTime;
			var t = elapsed / duration;
			
			container.anchoredPosition = Vector2.Lerp(initialAnchoredPosition, finalAnchoredPosition, Easing.Cubic.InOut(t));

			yield return null;
		}

		container.anchoredPosition = finalAnchoredPosition;

		centerOnTransition = null;
	}

	void CenterOnImmediately(Vector2 position) {
		container.anchoredPosition = position;
	}

	void StopGroupActiveInactiveTransition(CanvasGroup group) {
		if (groupActiveInactiveTransitions.ContainsKey(group)) {
			var coroutine = groupActiveInactiveTransitions[group];
			StopCoroutine(coroutine);
			groupActiveInactiveTransitions.Remove(group);
		}
	}

	protected void SetGroupActive(CanvasGroup group, float duration = 1) {
		StopGroupActiveInactiveTransition(group);
		group.interactable = true;

		if (duration > 0) {
			groupActiveInactiveTransitions[group] = StartCoroutine(SetGroupActiveTransition(group, duration));
		}
		else {
			SetGroupActiveImmediately(group);
		}
	}

	IEnumerator SetGroupActiveTransition(CanvasGroup group, float duration) {
		float elapsed = 0;
		float originalAlpha = group.alpha;
		float oneMinusOriginalAlpha = 1 - group.alpha;

		while (elapsed < duration) {
			elapsed += Time.unscaledDeltaTime;
			var t = elapsed / duration;
			
			if (t < 0.5f) {
				group.alpha = originalAlpha + oneMinusOriginalAlpha * Easing.Cubic.InOut(t) / 0.5f;
			}
			else {
				group.alpha = 1;
			}

			yield return null;
		}
	}

	void SetGroupActiveImmediately(CanvasGroup group) {
		group.alpha = 1;
	}

	protected void SetGroupInactive(CanvasGroup group, float duration = 1) {
		StopGroupActiveInactiveTransition(group);
		group.interactable = false;

		if (duration > 0) {
			groupActiveInactiveTransitions[group] = StartCoroutine(SetGroupInactiveTransition(group, duration));
		}
		else {
			SetGroupInactiveImmediately(group);
		}
	}

	IEnumerator SetGroupInactiveTransition(CanvasGroup group, float duration) {
		float elapsed = 0;
		float originalAlpha = group.alpha;

		while (elapsed < duration) {
			elapsed += Time.unscaledDeltaTime;
			var t = elapsed / duration;

			if (t < 0.5f) {
				group.alpha = originalAlpha;
			}
			else {
				group.alpha = originalAlpha * (1 - (Easing.Cubic.InOut(t) - 0.5f) / 0.5f);
			}

			yield return null;
		}
	}

	void SetGroupInactiveImmediately(CanvasGroup group) {
		group.alpha = 0;
	}

	void OpenAchievements() {
		#if UNITY_STANDALONE
		Steamworks.SteamFriends.ActivateGameOverlay("Achievements");
		#endif
	}

	void OnAuthenticatedShowAchievements(bool success) {
		openAchievementsLoading.SetActive(false);
		if (success) {
			config.ShouldLogIn = true;
			config.Save();
			Social.Active.ShowAchievementsUI();
		}
	}

	void OpenOrCloseSettings() {
		if (settings.interactable) {
			CloseSettings();
		}
		else {
			OpenSettings();
		}
	}

	void OpenSettings() {
		SetGroupInactive(achievementsHeader);
		SetGroupInactive(aboutHeader);
		SetGroupInactive(progressHeader);
		SetGroupInactive(saveAndQuitHeader);
		SetGroupActive(settings);
		CenterOn(settingsMenu);
		sounds.Play(sounds.menu_open_submenu, audio);
	}

	void CloseSettings() {
		SetGroupActive(achievementsHeader);
		SetGroupActive(aboutHeader);
		SetGroupActive(progressHeader);
		SetGroupActive(saveAndQuitHeader);
		SetGroupInactive(settings);
		CenterOn(topLevelMenu);
		sounds.Play(sounds.menu_close_submenu, audio);
	}

	void OpenOrCloseProgress() {
		if (progressOptions.interactable) {
			CloseProgress();
		}
		else {
			OpenProgress();
		}
	}

	void OpenProgress() {
		SetGroupInactive(achievementsHeader);
		SetGroupInactive(aboutHeader);
		SetGroupInactive(settingsHeader);
		SetGroupInactive(saveAndQuitHeader);
		SetGroupActive(progressOptions);
		SetGroupActive(otherProgressOptions);
		CenterOn(progressMenu);
		sounds.Play(sounds.menu_open_submenu, audio);
	}

	void CloseProgress() {
		SetGroupActive(achievementsHeader);
		SetGroupActive(aboutHeader);
		SetGroupActive(settingsHeader);
		SetGroupActive(saveAndQuitHeader);
		SetGroupInactive(progressOptions);
		SetGroupInactive(otherProgressOptions);
		CenterOn(topLevelMenu);
		sounds.Play(sounds.menu_close_submenu, audio);
	}

	void OpenOrCloseAbout() {
		if (about.interactable) {
			CloseAbout();
		}
		else {
			OpenAbout();
		}
	}

	void OpenAbout() {
		SetGroupInactive(achievementsHeader);
		SetGroupInactive(progressHeader);
		SetGroupInactive(settingsHeader);
		SetGroupInactive(saveAndQuitHeader);
		SetGroupActive(about);
		CenterOn(aboutMenu);
		sounds.Play(sounds.menu_open_submenu, audio);
	}

	void CloseAbout() {
		SetGroupActive(achievementsHeader);
		SetGroupActive(progressHeader);
		SetGroupActive(settingsHeader);
		SetGroupActive(saveAndQuitHeader);
		SetGroupInactive(about);
		CenterOn(topLevelMenu);
		sounds.Play(sounds.menu_close_submenu, audio);
	}

	void OpenOrCloseClearProgress() {
		if (clearProgress.interactable) {
			CloseClearProgress();
		}
		else {
			OpenClearProgress();
		}
	}

	void OpenClearProgress() {
		SetGroupInactive(progressHeader);
		SetGroupInactive(otherProgressOptions);
		SetGroupActive(clearProgress);
		CenterOn(clearProgressMenu);
		sounds.Play(sounds.menu_open_submenu, audio);
	}

	void CloseClearProgress() {
		SetGroupActive(progressHeader);
		SetGroupActive(otherProgressOptions);
		SetGroupInactive(clearProgress);
		CenterOn(progressMenu);
		sounds.Play(sounds.menu_close_submenu, audio);
	}

	void SaveAndQuit() {
		Application.Quit();
	}

	void SetAllowPortraitTo(bool enabled) {
		config.AllowPortrait = enabled;
		config.Save();
		sounds.Play(sounds.button_click, audio);
	}

	void SetCloudSaveTo(bool enabled) {
	}

	IEnumerator UpdateFullScreenState() {
		var previousFullScreen = Screen.fullScreen;
		while (enabled) {
			if (Screen.fullScreen != previousFullScreen) {
				toggleFullScreen.onValueChanged.RemoveListener(SetFullScreenTo);
				toggleFullScreen.isOn = Screen.fullScreen;
				toggleFullScreen.onValueChanged.AddListener(SetFullScreenTo);
				previousFullScreen = Screen.fullScreen;
			}
			yield return null;
		}
	}

	void SetFullScreenTo(bool fullScreen) {
		if (fullScreen) {
			config.WindowWidth = Screen.width;
			config.WindowHeight = Screen.height;
			config.Save();
			var resolution = Screen.currentResolution;
			Screen.SetResolution(resolution.width, resolution.height, true);
		}
		else {
			if (config.WindowWidth <= 0 || config.WindowHeight <= 0) {
				Screen.fullScreen = false;
			}
			else {
				Screen.SetResolution(config.WindowWidth, config.WindowHeight, false);
			}
		}

		if (!Application.isMobilePlatform) {
			Application.targetFrameRate = Screen.currentResolution.refreshRate;
		}

		sounds.Play(sounds.button_click, audio);
	}

	protected void SetUnlockAllLevelsTo(bool unlocked) {
		progress.UnlockAllLevels = unlocked;
		progress.Save();
		levelSelect.CloseMenu();
		sounds.Play(sounds.button_click, audio);
	}

	void SetMusicVolumeTo(float value) {
		config.MusicVolume = value;
		SaveConfig();
	}

	void SetSoundsVolumeTo(float value) {
		config.SoundsVolume = value;
		SaveConfig();
	}

	void SaveConfig() {
		if (saveConfig != null) {
			StopCoroutine(saveConfig);
		}
		StartCoroutine(saveConfig = SaveConfigTransition());
	}

	IEnumerator SaveConfigTransition() {
		yield return new WaitForSeconds(0.5f);
		config.Save();
		saveConfig = null;
	}

	protected void ClearProgress() {
		menu.interactable = false;
		buttons.interactable = false;
		StartCoroutine(ClearProgressTransition());
	}

	IEnumerator ClearProgressTransition() {
		float elapsed = 0;
		while (elapsed < 0.5f) {
			elapsed += Time.unscaledDeltaTime;
			var t = elapsed / 0.5f;
			menu.alpha = 1 - Easing.Cubic.Out(t);
			yield return null;
		}
		menu.alpha = 0;
		progress.Clear();
		controller.ShowTitleScreen();
	}

	void SwitchProfile() {
		menu.interactable = false;
		buttons.interactable = false;
		TitleScreen.forceMultipleSlots = true;
		StartCoroutine(SwitchProfileTransition());
		sounds.Play(sounds.button_click, audio);
	}

	IEnumerator SwitchProfileTransition() {
		float elapsed = 0;
		while (elapsed < 0.5f) {
			elapsed += Time.unscaledDeltaTime;
			var t = elapsed / 0.5f;
			menu.alpha = 1 - Easing.Cubic.Out(t);
			yield return null;
		}
		menu.alpha = 0;
		controller.ShowTitleScreen();
	}

	void OpenMoreGames() {
		string platform = "pc";
		if (Application.platform == RuntimePlatform.Android) {
			platform = "android";
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			platform = "ios";
		}

		Application.OpenURL(string.Format("http://www.games-publisher.example/games/more/?platform={0}&from=cosmic", platform));
	}

	void OpenRateTheGame() {
		if (Application.platform == RuntimePlatform.Android) {
			Application.OpenURL(string.Format("market://details?id={0}", googlePlayId));
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			Application.OpenURL(string.Format("itms-apps://itunes.apple.com/app/viewContentsUserReviews?id={0}", iTunesId));
		}
	}

	void ShowCredits() {
		controller.ShowCredits();
		sounds.Play(sounds.button_click, audio);
	}

	public void OnPointerDown(PointerEventData eventData) {
	}
	
	public void OnPointerUp(PointerEventData eventData) {
	}
	
	public void OnPointerClick(PointerEventData eventData) {
		if (handleSelectableOuterHitbox.HasStolenFocus) {
			return;
		}

		CloseSubmenu();
	}

	protected virtual void CloseSubmenu() {
		if (clearProgress.interactable) {
			CloseClearProgress();
		}
		else if (progressOptions.interactable) {
			CloseProgress();
		}
		else if (settings.interactable) {
			CloseSettings();
		}
		else if (about.interactable) {
			CloseAbout();
		}
		else {
			levelSelect.CloseMenu();
		}
	}
}
