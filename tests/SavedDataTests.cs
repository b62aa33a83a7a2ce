/*
 * Checks that progress, profiles and config survive a save and a reload, and that the title screen
 * picks between a single Play prompt and profile slots. Each test builds a World, writes profile
 * data through Save, then builds a TitleScreen with Title and drives it with simulated input and
 * frames.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Condition = FinalLevel.SecretObstacleRaiseCondition;

public class SavedDataTests {

	static TitleScreen Title(World w) {
		// The component is added while its object is inactive, so its fields are filled before it
		// is switched on and run for one frame.
		var go = w.controller.titleScreen;
		go.SetActive(false);
		var t = go.AddComponent<TitleScreen>();
		// Each public GameObject or Component field gets a new object named after the field, so
		// the screen never meets a null reference.
		foreach (var f in typeof(TitleScreen).GetFields()) {
			if (f.FieldType == typeof(GameObject)) f.SetValue(t, new GameObject(f.Name));
			else if (f.FieldType.IsSubclassOf(typeof(Component))) f.SetValue(t, new GameObject(f.Name).AddComponent(f.FieldType));
		}
		t.sounds = w.sounds;
		go.SetActive(true);
		Host.Frame(World.Dt);
		return t;
	}

	/// <summary>
	/// Holds the key down for one frame, then lets it go for another frame.
	/// </summary>
	static void Release(KeyCode key) {
		Input.SetKey(key, true);
		Host.Frame(World.Dt);
		Input.SetKey(key, false);
		Host.Frame(World.Dt);
	}

	/// <summary>
	/// Completes a level named after the profile, plus each listed secret, then writes the profile.
	/// </summary>
	static void Save(World w, string profile, params string[] secrets) {
		w.profiles.Open(profile);
		w.progress.CompleteLevel(profile);
		foreach (var s in secrets) w.progress.CompleteSecretSolution(s);
		w.progress.Save();
	}

	[Fact]
	public void OneProfileContinuesOnceOnAKeyOrClick() {
		// Runs twice: once with the Space key, once with a click on the background.
		foreach (var key in new[] { true, false }) {
			using var w = new World(false);
			// profile_2 is saved with no progress, so the screen still shows the single Play
			// prompt.
			w.profiles.Open("profile_2");
			w.progress.Save();
			Save(w, "profile_1");
			var t = Title(w);
			Assert.True(t.play.activeSelf && t.background.interactable);
			if (key) Release(KeyCode.Space);
			else t.background.onClick.Invoke();
			// A second input after the first must not fire again: the group stays non-interactable
			// and only one click sound plays.
			Release(KeyCode.Return);
			Assert.False(t.group.interactable);
			Assert.True(World.RunUntil(() => !w.controller.Transitioning, 2));
			Assert.True(w.controller.levelSelect.activeSelf);
			Assert.False(t.gameObject.activeSelf);
			Assert.Equal("button_click", Assert.Single(t.GetComponent<AudioSource>().oneShots).name);
			Assert.True(w.progress.Loaded);
		}
	}

	[Fact]
	public void SeveralProfilesShowTheSlots() {
		using (var f = new World(false)) {
			// The flag shows the slots even with no saves; clicking slot A resets it.
			TitleScreen.forceMultipleSlots = true;
			var t = Title(f);
			Assert.True(t.slots.activeSelf);
			Assert.Equal("", t.slotADescription.text);
			t.slotA.onClick.Invoke();
			Assert.False(TitleScreen.forceMultipleSlots);
		}
		using var w = new World(false);
		Save(w, "profile_2", "level_1", "level_2");
		Save(w, "profile_1");
		// profile_1 now has two completed levels, so slot A reads "2 levels" and the never-saved
		// third slot is empty.
		w.progress.CompleteLevel("level_1");
		w.progress.Save();
		var s = Title(w);
		Assert.True(s.slots.activeSelf);
		Assert.False(s.play.activeSelf || s.background.interactable || s.close.interactable);
		Assert.Equal(("2 levels", "1 level", ""), (s.slotADescription.text, s.slotBDescription.text, s.slotCDescription.text));
		s.slotB.onClick.Invoke();
		// The two secrets saved for profile_2 are enough for this unlock.
		Assert.True(w.progress.HasUnlockedFinalLevelTwoMonoliths());
		Assert.True(w.controller.Transitioning);
	}

	[Fact]
	public void FinalLevelAnswersAreSavedAndCleared() {
		using var w = new World();
		var p = w.progress;
		Assert.Equal((Condition.None, Condition.None), (p.FinalLevelFirstConditionMet, p.FinalLevelSecondConditionMet));
		p.CompleteSecretSolution("a");
		Assert.False(p.HasUnlockedFinalLevelTwoMonoliths() || p.ShouldIntroFinalLevelTwoMonoliths());
		// Repeating "a" does not count twice; the intro needs a second distinct secret.
		p.CompleteSecretSolution("a");
		p.CompleteSecretSolution("b");
		Assert.True(p.ShouldIntroFinalLevelTwoMonoliths());
		Assert.False(p.HasUnlockedFinalLevelFourMonoliths());
		p.ShowedIntroForFinalLevelTwoMonoliths();
		p.CompleteSecretSolution("c");
		p.CompleteSecretSolution("d");
		p.FinalLevelSecondConditionMet = Condition.FirstCarriageSlimed;
		p.CompletedFinalLevelWithFourMonoliths();
		p.Save();
		// A fresh Progress reads the file back, which proves the values were written.
		var q = new GameObject().AddComponent<Progress>();
		q.Load("profile_1");
		Assert.False(q.ShouldIntroFinalLevelTwoMonoliths());
		Assert.True(q.HasShownIntroForFinalLevelTwoMonoliths() && q.ShouldIntroFinalLevelFourMonoliths());
		Assert.True(q.HasCompletedFinalLevelWithFourMonoliths());
		Assert.Equal((Condition.None, Condition.FirstCarriageSlimed), (q.FinalLevelFirstConditionMet, q.FinalLevelSecondConditionMet));
		// Clearing wipes the saved profile, and reloading drops p's in-memory state.
		q.Clear();
		Assert.True(w.profiles.Preview("profile_1").fresh);
		p.Load("profile_1");
		Assert.False(p.HasUnlockedFinalLevelTwoMonoliths() || p.HasCompletedFinalLevelWithFourMonoliths());
	}

	[Fact]
	public void MissingOrEmptyFilesLoadDefaultsAndConfigIsKept() {
		using var w = new World(false);
		var dir = Directory.CreateDirectory(Application.persistentDataPath).FullName;
		// A missing file loads as null rather than throwing.
		Assert.Null(new FilePersistence<Config.Data>(dir, "none").Load());
		Assert.Null(w.profiles.Preview("profile_2"));
		// A whitespace-only profile and an empty config must both fall back to defaults.
		File.WriteAllText(Path.Combine(dir, "profile_2"), " ");
		File.WriteAllText(Path.Combine(dir, "config"), "");
		w.profiles.Open("profile_2");
		Assert.Equal(Condition.None, w.progress.FinalLevelFirstConditionMet);
		Assert.False(w.progress.UnlockAllLevels);
		var c = new GameObject().AddComponent<Config>();
		Assert.Equal((1f, 1f), (c.MusicVolume, c.SoundsVolume));
		c.MusicVolume = 0.25f;
		c.WindowWidth = 800;
		c.AllowPortrait = true;
		c.Save();
		// A new Config reads the saved values, and the untouched sounds volume stays at 1.
		var d = new GameObject().AddComponent<Config>();
		Assert.Equal((0.25f, 1f, 800, true), (d.MusicVolume, d.SoundsVolume, d.WindowWidth, d.AllowPortrait));
	}
}
