/*
 * Tests the options menu: moving between submenus, platform-dependent buttons and links, profile
 * actions, and settings that persist to the config file. Menu builds the component the way its
 * scene holds it. It turns each public field into a child or component by reflection, gives the
 * children distinct anchored positions and wires the transitions, all before activation. Saved
 * reads the config back from persistent data, and returns null before anything has been saved.
 */
using System;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class OptionsMenuTests {

	/// <summary>The menu as its scene holds it: every public field a child; each RectTransform array two buttons.</summary>
	static OptionsMenu Menu(World w) {
		var go = new GameObject("options");
		go.SetActive(false);
		go.AddComponent<AudioSource>();
		var m = go.AddComponent<OptionsMenu>();
		m.sounds = w.sounds;
		var i = 0;
		foreach (var f in typeof(OptionsMenu).GetFields()) {
			var t = f.FieldType;
			// Child i sits at x i*100 and y half that. A RectTransform array pairs it with a child
			// at the origin, so the container centres on the negated midpoint: 300,150 with 0,0
			// gives -150,-75.
			var c = Child(go, f.Name, ++i * 100);
			if (t == typeof(RectTransform[])) f.SetValue(m, new[] { c, Child(go, f.Name, 0) });
			else if (t == typeof(GameObject)) f.SetValue(m, c.gameObject);
			else if (typeof(Component).IsAssignableFrom(t)) f.SetValue(m, t == typeof(RectTransform) ? c : c.gameObject.AddComponent(t));
		}
		m.aboutToSettings.start = m.aboutToProgress.start = (RectTransform)m.openAbout.transform;
		m.aboutToSettings.end = (RectTransform)m.openSettings.transform;
		m.aboutToProgress.end = (RectTransform)m.openProgress.transform;
		m.levelSelect.ui.menu = m.menu;
		go.SetActive(true);
		// One frame lets the menu finish its startup before a test uses it.
		Host.Frame(World.Dt);
		return m;
	}

	static RectTransform Child(GameObject parent, string name, float x) {
		var r = new GameObject(name).AddComponent<RectTransform>();
		r.SetParent(parent.transform);
		r.anchoredPosition = new Vector2(x, x / 2);
		return r;
	}

	static Config.Data Saved() => new FilePersistence<Config.Data>(Application.persistentDataPath, "config").Load();

	[Fact]
	public void SubmenusOpenAndCloseFromButtonsCancelAndBackgroundClicks() {
		using var w = new World();
		var m = Menu(w);
		var clips = m.GetComponent<AudioSource>().oneShots;
		var headers = new[] { m.achievementsHeader, m.settingsHeader, m.aboutHeader, m.progressHeader, m.saveAndQuitHeader };
		// Hidden groups must be mid-fade at 0.7s and finished by 1.1s. Shown groups must be
		// interactable at full alpha, the container centred on the target pair, and the last clip
		// the expected one.
		void Step(Action act, RectTransform[] on, string clip, CanvasGroup[] shown, params CanvasGroup[] hidden) {
			act();
			Host.Run(0.7f, World.Dt);
			Assert.All(hidden, g => Assert.InRange(g.alpha, 0.01f, 0.99f));
			Host.Run(0.4f, World.Dt);
			Assert.All(shown, g => Assert.True(g.interactable && g.alpha == 1));
			Assert.All(hidden, g => Assert.True(!g.interactable && g.alpha == 0));
			Assert.Equal(-(on[0].anchoredPosition + on[1].anchoredPosition) / 2, m.container.anchoredPosition);
			Assert.Equal(clip, clips[^1].name);
		}
		void Cancel() {
			// Releases before pressing, so each call starts from an unpressed state.
			Input.SetButton("Cancel", false);
			Input.SetButton("Cancel", true);
		}
		void Click() => m.OnPointerClick(new PointerEventData());
		// Each button opens its submenu and fades the other headers. Clicking it again closes back
		// to the top level.
		foreach (var (b, g, on, h) in new[] { (m.openSettings, m.settings, m.settingsMenu, m.settingsHeader), (m.openAbout, m.about, m.aboutMenu, m.aboutHeader), (m.openProgress, m.progressOptions, m.progressMenu, m.progressHeader) }) {
			var others = headers.Where(x => x != h).ToArray();
			Step(b.onClick.Invoke, on, "menu_open_submenu", new[] { g, h }, others);
			Step(b.onClick.Invoke, m.topLevelMenu, "menu_close_submenu", headers, g);
		}
		m.openProgress.onClick.Invoke();
		Host.Run(1.1f, World.Dt);
		Step(m.openClearProgress.onClick.Invoke, m.clearProgressMenu, "menu_open_submenu", new[] { m.clearProgress, m.progressOptions }, m.progressHeader, m.otherProgressOptions);
		Step(Cancel, m.progressMenu, "menu_close_submenu", new[] { m.progressHeader, m.otherProgressOptions, m.progressOptions }, m.clearProgress);
		var hitbox = m.GetComponent<HandleSelectableOuterHitbox>();
		m.yesClearProgress.transform.SetParent(m.clearProgress.transform);
		m.credits.transform.position = m.moreGames.transform.position + new Vector3(35, -25, 0);
		hitbox.OnPointerDown(new PointerEventData { position = (Vector2)m.moreGames.transform.position + new Vector2(15, -15) });
		hitbox.OnPointerClick(null);
		// The press 15,-15 from moreGames opens its link even with credits placed at 35,-25. The
		// background click that follows leaves the progress submenu open.
		Click();
		Host.Frame(World.Dt);
		Assert.True(m.progressOptions.interactable);
		Assert.Contains("platform=pc", Application.openedURL);
		hitbox.OnPointerDown(new PointerEventData { position = (Vector2)m.moreGames.transform.position + new Vector2(25, 0) });
		// A press 25 to the right of moreGames does not take focus.
		Assert.False(hitbox.HasStolenFocus);
		hitbox.OnPointerDown(new PointerEventData { position = (Vector2)m.yesClearProgress.transform.position - new Vector2(8, 0) });
		// With yesClearProgress parented under clearProgress, a press just left of it and a
		// background click close everything back to the top level.
		Step(Click, m.topLevelMenu, "menu_close_submenu", headers, m.progressOptions, m.otherProgressOptions);
		Assert.True(m.menu.interactable);
		Cancel();
		Host.Frame(World.Dt);
		// Cancel at the top level makes the menu non-interactable.
		Assert.False(m.menu.interactable);
	}

	[Fact]
	public void AboutOptionsAndControlsFollowThePlatform() {
		using var w = new World();
		var d = Menu(w);
		d.openAchievements.onClick.Invoke();
		Assert.Equal("Achievements", SteamFriends.activatedOverlay);
		d.saveAndQuit.onClick.Invoke();
		Assert.True(Application.quitRequested);
		d.credits.onClick.Invoke();
		Host.Run(0.3f, World.Dt);
		Assert.True(w.controller.credits.activeSelf);
		// Phones get a rate link starting market: on Android or itms-apps: on iOS, plus the
		// portrait option. PC gets full screen and save and quit.
		foreach (var (platform, name) in new[] { (RuntimePlatform.WindowsPlayer, "pc"), (RuntimePlatform.Android, "android"), (RuntimePlatform.IPhonePlayer, "ios") }) {
			Application.platform = platform;
			var phone = Application.isMobilePlatform = name != "pc";
			var m = Menu(w);
			m.moreGames.onClick.Invoke();
			Assert.Contains("platform=" + name, Application.openedURL);
			m.rateTheGame.onClick.Invoke();
			Assert.Equal(phone, Application.openedURL.StartsWith(name == "android" ? "market:" : "itms-apps:"));
			Assert.Equal(phone, m.rateTheGame.gameObject.activeSelf);
			Assert.Equal(phone, m.allowPortrait.gameObject.activeSelf);
			Assert.Equal(!phone, m.toggleFullScreen.gameObject.activeSelf);
			Assert.Equal(!phone, m.saveAndQuit.gameObject.activeSelf);
		}
	}

	[Fact]
	public void UnlockAllLevelsClearProgressAndSwitchProfileUseTheOpenProfile() {
		using var w = new World();
		var m = Menu(w);
		m.unlockAllLevels.isOn = true;
		Assert.False(m.menu.interactable);
		// Turning the toggle on writes it to profile_1 at once, and a new menu reads it back.
		Assert.True(new FilePersistence<Progress.Data>(Application.persistentDataPath, "profile_1").Load().unlockAllLevels);
		m = Menu(w);
		Assert.True(m.unlockAllLevels.isOn);
		w.progress.CompleteLevel("level_1");
		w.progress.Save();
		w.controller.titleScreen.SetActive(false);
		m.yesClearProgress.onClick.Invoke();
		Assert.False(m.menu.interactable || m.buttons.interactable);
		Host.Run(0.3f, World.Dt);
		// Clearing disables the menu and buttons and fades them out. The profile is wiped only
		// once the fade ends, and then the title screen returns.
		Assert.InRange(m.menu.alpha, 0.01f, 0.99f);
		Assert.False(w.profiles.Preview("profile_1").fresh);
		Host.Run(0.6f, World.Dt);
		Assert.Equal(0, m.menu.alpha);
		Assert.True(w.profiles.Preview("profile_1").fresh);
		Assert.True(w.controller.titleScreen.activeSelf);
		w.controller.titleScreen.SetActive(false);
		Menu(w).switchProfile.onClick.Invoke();
		// Switching profile forces multiple slots, and the title screen shows within 0.9s.
		Assert.True(TitleScreen.forceMultipleSlots);
		Host.Run(0.9f, World.Dt);
		Assert.True(w.controller.titleScreen.activeSelf);
	}

	[Fact]
	public void SettingsAreStoredInConfigAndSaved() {
		using var w = new World();
		var m = Menu(w);
		m.musicVolume.value = 0.3f;
		Host.Run(0.4f, World.Dt);
		m.soundsVolume.value = 0.6f;
		Assert.Equal((0.3f, 0.6f), (w.config.MusicVolume, w.config.SoundsVolume));
		w.sounds.menu_open_submenu.volume = 0.5f;
		m.openSettings.onClick.Invoke();
		// The clip volume of 0.5 times the sounds volume of 0.6 gives a one-shot at 0.3.
		Assert.Equal(0.3f, m.GetComponent<AudioSource>().oneShotVolumes[^1], 5);
		Host.Run(0.4f, World.Dt);
		Assert.Null(Saved());
		Host.Run(0.2f, World.Dt);
		// The config is not saved 0.4s after the last change but is by 0.6s.
		Assert.Equal((0.3f, 0.6f), (Saved().musicVolume, Saved().soundsVolume));
		m.toggleFullScreen.isOn = true;
		Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
		// Full screen uses 1920x1080, while the saved window size stays 1280x720, which leaving
		// full screen restores.
		Assert.Equal((1280, 720), (Saved().windowWidth, Saved().windowHeight));
		m.toggleFullScreen.isOn = false;
		Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
		Screen.fullScreen = true;
		Host.Frame(World.Dt);
		// Full screen switched outside the menu updates the toggle on the next frame without
		// resizing.
		Assert.True(m.toggleFullScreen.isOn);
		Assert.Equal(1280, Screen.width);
		Application.isMobilePlatform = true;
		m = Menu(w);
		Assert.True(m.allowPortrait.gameObject.activeSelf);
		m.allowPortrait.isOn = true;
		Assert.True(Saved().allowPortrait);
		SystemInfo.deviceModel = "iPad7,5";
		// With this device model, a newly built menu hides the portrait option.
		Assert.False(Menu(w).allowPortrait.gameObject.activeSelf);
	}
}
