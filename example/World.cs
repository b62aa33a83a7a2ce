using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The engine's part, for the example and the tests: the main scene's objects, and one level's scene
/// built as it would hold them. Each run makes a new World; disposing it clears every object.
/// </summary>
public class World : IDisposable {
	public readonly FatController controller;
	public readonly Sounds sounds;
	public readonly LevelDatabase levels;
	public readonly Strings strings;
	public readonly Music music;
	public readonly Config config;
	public readonly Progress progress;
	public readonly Profiles profiles;
	public Level level;
	public Simulator simulator;
	public Game game;

	public World(bool openProfile = true) {
		Host.Reset();
		Credits.warp = false;
		TitleScreen.forceMultipleSlots = false;
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString());
		sounds = ScriptableObject.CreateInstance<Sounds>();
		foreach (var field in typeof(Sounds).GetFields()) {
			if (field.FieldType == typeof(Sounds.SoundsEntry)) ((Sounds.SoundsEntry)field.GetValue(sounds)).clip = new AudioClip(field.Name);
		}
		sounds.music_level_ambience = new[] { Entry("ambience_0"), Entry("ambience_1") };
		levels = ScriptableObject.CreateInstance<LevelDatabase>();
		levels.filenames = new[] { "level_1", "level_2" };
		levels.ambience = new[] { 0, 1 };
		strings = ScriptableObject.CreateInstance<Strings>();
		var main = new GameObject("main");
		main.SetActive(false);
		controller = main.AddComponent<FatController>();
		controller.sounds = sounds;
		controller.levels = levels;
		controller.strings = strings;
		controller.fade = main.AddComponent<CanvasGroup>();
		controller.titleScreen = new GameObject("title screen");
		controller.levelSelect = new GameObject("level select");
		controller.credits = new GameObject("credits");
		controller.credits.SetActive(false);
		controller.credits.AddComponent<Credits>().warpEffect = new GameObject("warp");
		music = main.AddComponent<Music>();
		music.menu.audio = new GameObject("menu").AddComponent<AudioSource>();
		music.ambience.audio = new GameObject("ambience").AddComponent<AudioSource>();
		music.overlay.audio = new GameObject("overlay").AddComponent<AudioSource>();
		config = main.AddComponent<Config>();
		progress = main.AddComponent<Progress>();
		profiles = main.AddComponent<Profiles>();
		main.SetActive(true);
		if (openProfile) profiles.OpenDefault();
	}

	public static Sounds.SoundsEntry Entry(string clip) => new Sounds.SoundsEntry { clip = new AudioClip(clip) };

	public void Dispose() => Host.Reset();

	/// <summary>An inactive level object with its Level, Simulator and Game; Play() activates it.</summary>
	public Level NewLevel(int width, int height, string scene = "level_1") {
		var go = new GameObject(scene);
		go.SetActive(false);
		go.scene = new Scene { name = scene };
		game = go.AddComponent<Game>();
		level = go.GetComponent<Level>();
		simulator = go.GetComponent<Simulator>();
		level.container = new GameObject("container").transform;
		level.container.SetParent(go.transform);
		level.width = width;
		level.height = height;
		return level;
	}

	public T Add<T>(int x, int y, int dx = 1, int dy = 0) where T : Piece {
		var go = new GameObject(typeof(T).Name + " " + x + "," + y);
		go.transform.SetParent(level.container);
		var piece = go.AddComponent<T>();
		piece.position = new Vector2i(x, y);
		piece.direction = new Vector2i(dx, dy);
		piece.SetTransformFromState();
		return piece;
	}

	/// <summary>Straight track along x from x0 to x1 in row y.</summary>
	public void Row(int x0, int x1, int y = 0) {
		for (var x = x0; x <= x1; x++) Track(x, y, new Vector2i(-1, 0), new Vector2i(1, 0));
	}

	public Track Track(int x, int y, Vector2i a, Vector2i b, TrackType type = TrackType.Straight) {
		var track = Add<Track>(x, y, b.x, b.y);
		track.connection1 = a;
		track.connection2 = b;
		track.type = type;
		return track;
	}

	public Door Door(int x, DoorType type, int dx, DoorExitType exit = DoorExitType.Primary) {
		var door = Add<Door>(x, 0, dx);
		door.Type = type;
		door.exitType = exit;
		door.redLights = new GameObject("red");
		door.redLights.transform.SetParent(door.transform);
		return door;
	}

	public TrackCurve Curve(int x, int dx, float length = 9) {
		var curve = Add<TrackCurve>(x, 0, dx);
		curve.spline = curve.gameObject.AddComponent<BezierSpline>();
		curve.spline.points = new[] { new Vector3(0, 0.3f, -0.5f), new Vector3(0, 0.3f, length / 3 - 0.5f), new Vector3(0, 0.3f, length * 2 / 3 - 0.5f), new Vector3(0, 0.3f, length - 0.5f) };
		return curve;
	}

	/// <summary>A locomotive at x with n carriages behind it, all facing +x.</summary>
	public Locomotive Train(int x, int carriages = 1, int y = 0) {
		var locomotive = Add<Locomotive>(x, y);
		locomotive.driver = new GameObject("driver").AddComponent<Driver>();
		locomotive.driver.transform.SetParent(locomotive.transform);
		for (var i = 1; i <= carriages; i++) Add<Carriage>(x - i, y);
		return locomotive;
	}

	public Passenger Passenger(int x, int y, PassengerColor color) {
		var passenger = Add<Passenger>(x, y, 0, -1);
		passenger.color = color;
		return passenger;
	}

	public Home Home(int x, int y, PassengerColor color, int priority = 0) {
		var home = Add<Home>(x, y, 0, -1);
		home.color = color;
		home.priority = priority;
		return home;
	}

	/// <summary>
	/// The standard level, row y = 0, grid 8 × 2: entry curve at x = -3, outer and inner entry doors
	/// at -2 and -1, the train (a carriage at 0, the locomotive at 1), inner exit at 7, outer exit at
	/// 10, exit curve at 11. A passenger waits at (2, 1) for the home at (3, 1).
	/// </summary>
	public void StandardLevel(PassengerColor passenger = PassengerColor.Red, PassengerColor home = PassengerColor.Red) {
		NewLevel(8, 2);
		Curve(-3, -1);
		Row(-2, 10);
		Door(-2, DoorType.OuterEntry, 1);
		Door(-1, DoorType.InnerEntry, 1);
		Door(7, DoorType.InnerExit, -1);
		Door(10, DoorType.OuterExit, -1);
		Curve(11, 1);
		Train(1);
		Passenger(2, 1, passenger);
		Home(3, 1, home);
	}

	/// <summary>Activates the level: the next frame starts the simulator and the intro.</summary>
	public void Play() => level.gameObject.SetActive(true);

	public const float Dt = 0.02f;

	/// <summary>Runs frames until the condition holds; false if it does not within the time.</summary>
	public static bool RunUntil(Func<bool> condition, float seconds = 30) {
		for (var t = 0f; t < seconds; t += Dt) {
			if (condition()) return true;
			Host.Frame(Dt);
		}
		return condition();
	}

	/// <summary>Plays the level through its intro, until the simulator is ready.</summary>
	public void PlayIntro() {
		Play();
		Host.Frame(Dt);
		RunUntil(() => simulator.Ready);
	}
}
