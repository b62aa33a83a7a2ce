/*
 * Drives whole-game flow: leaving the title screen, entering and exiting levels, saving
 * completions, music fades during the intro and the simulation, and loading localised strings.
 * Each test builds a fresh World in a using, so it is disposed even when an assert fails. Time is
 * advanced with Host.Frame, Host.Run or World.RunUntil, and the tests then check screens, event
 * counts and saved data. Settle is the shared wait for a controller screen transition to end.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class FlowTests {

	/// <summary>
	/// Asserts on the RunUntil result, passing 2 as its limit, so a transition that never ends
	/// fails the test instead of being ignored.
	/// </summary>
	static void Settle(World w) => Assert.True(World.RunUntil(() => !w.controller.Transitioning, 2));

	[Fact]
	public void ContinueLevelsAndExitSwitchScreens() {
		using var w = new World();
		var c = w.controller;
		int enter = 0, exit = 0;
		c.onEnterLevel.AddListener(() => enter++);
		c.onExitLevel.AddListener(() => exit++);
		c.Continue();
		// Continue starts the transition at once, before any frame runs.
		Assert.True(c.Transitioning);
		Settle(w);
		Assert.False(c.titleScreen.activeSelf);
		Assert.True(c.levelSelect.activeSelf);
		w.StandardLevel();
		w.Play();
		Host.Frame(World.Dt);
		// The count is checked only after a frame, so onEnterLevel is expected to fire during a
		// frame rather than inside Play.
		Assert.Equal(1, enter);
		// Flagging credits before Exit sends the exit transition to the credits screen instead of
		// level select. onExitLevel has already fired inside Exit, before any settling.
		w.game.GoingToShowCredits();
		w.game.Exit();
		Assert.Equal(1, exit);
		Settle(w);
		Assert.True(c.credits.activeSelf);
		Assert.False(c.levelSelect.activeSelf);
		Object.Destroy(w.level.gameObject);
		w.StandardLevel();
		// The second level is left without the credits flag, so its exit returns to level select
		// and both counters reach 2.
		w.PlayIntro();
		w.game.Exit();
		Settle(w);
		Assert.Equal((2, 2), (enter, exit));
		Assert.True(c.levelSelect.activeSelf);
		Assert.False(c.credits.activeSelf);
	}

	[Fact]
	public void CompletionIsSavedWithItsSecretSolution() {
		using var w = new World();
		w.StandardLevel();
		w.Play();
		var first = w.game;
		Assert.False(first.HasSecretSolution);
		first.Complete();
		// A second Complete of the same level must not add to the count in the profile preview.
		first.Complete();
		Assert.Equal("1 level", w.profiles.Preview("profile_1").description);
		w.StandardLevel();
		// The secondary inner exit gives this level a secret solution. Renaming the scene makes
		// the save record it as a level other than the first.
		w.Door(5, DoorType.InnerExit, -1, DoorExitType.Secondary);
		w.level.gameObject.scene.name = "level_2";
		w.Play();
		Assert.True(w.game.HasSecretSolution);
		w.game.SecondaryComplete();
		// A separate Progress reloads profile_1 from storage, so these checks see what was written
		// rather than in-memory state.
		var saved = new GameObject().AddComponent<Progress>();
		saved.Load("profile_1");
		Assert.False(saved.HasUnlockedFinalLevelTwoMonoliths());
		// The final level unlocks only once both levels have a secondary completion; one alone
		// leaves it locked.
		first.SecondaryComplete();
		saved.Load("profile_1");
		Assert.True(saved.HasUnlockedFinalLevelTwoMonoliths());
		Assert.Equal("2 levels", w.profiles.Preview("profile_1").description);
	}

	/// <summary>
	/// Plays a standard level with menu music looping at full volume. Asserts that the menu volume
	/// never rises while it fades, and that it ends below 0.5 and stopped. Then waits until the
	/// simulator is Ready with ambience playing at volume 1. The caller must dispose the returned
	/// World.
	/// </summary>
	static World Intro(bool secret) {
		var w = new World();
		w.levels.ambience = new[] { 1, 0 };
		w.sounds.Loop(w.sounds.music_menu, w.music.menu.audio, false);
		w.music.menu.Volume = 1;
		w.StandardLevel();
		if (secret) w.Door(5, DoorType.InnerExit, -1, DoorExitType.Secondary);
		float last = 1;
		var fell = true;
		w.Play();
		Assert.True(World.RunUntil(() => {
			// fell stays true only while each frame's volume is no higher than the one before,
			// starting from 1.
			fell &= w.music.menu.Volume <= last;
			last = w.music.menu.Volume;
			return !w.music.menu.audio.isPlaying;
		}));
		Assert.True(fell && last < 0.5f);
		Assert.True(World.RunUntil(() => w.simulator.Ready && w.music.ambience.Volume == 1));
		Assert.True(w.music.ambience.audio.isPlaying);
		return w;
	}

	[Fact]
	public void MusicFollowsTheIntroAndTheSimulation() {
		using (var s = Intro(true)) Assert.Equal("music_monolith_ambience", s.music.ambience.audio.clip.name);
		using var w = Intro(false);
		var m = w.music;
		Assert.Equal("ambience_1", m.ambience.audio.clip.name);
		// At 0.5, the check below can confirm that the source volume is the overlay's fade volume
		// times this setting.
		w.config.MusicVolume = 0.5f;
		Assert.True(w.simulator.StartSimulation());
		Host.Run(0.5f, World.Dt);
		var v = m.overlay.Volume;
		Host.Frame(World.Dt);
		// Half a second into the run the overlay is still fading in. It is at least 0.1 and still
		// rises by more than 0.001 over one more frame.
		Assert.InRange(v, 0.1f, m.overlay.Volume - 0.001f);
		Assert.Equal("music_play_overlay", m.overlay.audio.clip.name);
		Assert.Equal(m.overlay.Volume * 0.5f, m.overlay.audio.volume, 4);
		Assert.True(m.ambience.Volume < 1);
		// After stopping, the overlay must stop at volume 0 and the ambience must return to 1.
		Assert.True(w.simulator.StopSimulation());
		Assert.True(World.RunUntil(() => !m.overlay.audio.isPlaying, 2));
		Assert.Equal(0, m.overlay.Volume);
		Assert.True(World.RunUntil(() => m.ambience.Volume == 1, 2));
	}

	[Fact]
	public void StringsImportAndFollowTheSystemLanguage() {
		using var w = new World();
		var s = w.strings;
		// Writes the private source field directly with tab-separated rows under a header of id,
		// note and language columns.
		typeof(Strings).GetField("source", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(s,
			"id\tnote\tEnglish\tFrench\nskipped\nhi\t-\tHello/you\tSalut\nbye\t-\tBye");
		s.Import();
		s.defaultLanguage = SystemLanguage.English;
		// Re-invokes the controller's private Awake after changing the system language; the
		// asserts below expect Strings to use the language that Awake selects.
		void Start(SystemLanguage l) {
			Application.systemLanguage = l;
			typeof(FatController).GetMethod("Awake", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(w.controller, null);
		}
		Start(SystemLanguage.French);
		Assert.Equal("Salut", s.Get("hi"));
		// bye has no French cell, so the English text is expected, and an unknown id comes back as
		// the id itself.
		Assert.Equal("Bye", s.Get("bye"));
		Assert.Equal("gone", s.Get("gone"));
		Start(SystemLanguage.German);
		// German is unsupported, so the English default applies, and the slash in the cell becomes
		// a line break.
		Assert.Equal("Hello\nyou", s.Get("hi"));
		Assert.True(s.IsSupported(SystemLanguage.French));
		Assert.False(s.IsSupported(SystemLanguage.German));
	}
}
