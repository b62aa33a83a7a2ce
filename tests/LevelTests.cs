/*
 * Exercises the train simulation on small built levels. It covers the intro through the entry
 * doors, the run, boarding and alighting, home choice, wormholes, slime, failure and the outro.
 * Levels come from StandardLevel or from NewLevel followed by Row, Train, Door, Passenger and Home
 * placements on grid cells. Each test plays the level, starts the simulator, advances frames until
 * a state such as Ready, Complete or Failed holds, and then checks grid positions, transforms,
 * events and the one-shot clips recorded on AudioSources. Parallel test runs are off for the
 * assembly, so tests that change static state such as Time.timeScale do not overlap.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LevelTests {

	static Vector2i V(int x, int y) => new Vector2i(x, y);
	/// <summary>
	/// Counts the one-shots with this clip name recorded on the source since it was created or last
	/// cleared.
	/// </summary>
	static int Count(AudioSource a, string clip) => a.oneShots.FindAll(c => c.name == clip).Count;
	/// <summary>
	/// Indexes the level's pieces of type T in the order GetPieces returns them; door indices below
	/// rely on that order.
	/// </summary>
	static T Get<T>(World w, int i = 0) where T : Piece => w.level.GetPieces<T>()[i];

	[Fact]
	public void PlayingALevelTakesThePassengerHomeAndCompletesIt() {
		using var world = new World();
		world.StandardLevel();
		world.PlayIntro();
		int completed = 0, boarded = 0;
		Home home = null;
		world.simulator.onComplete.AddListener(() => completed++);
		world.simulator.onPassengerBoarded.AddListener((p, c) => boarded++);
		world.simulator.onPassengerAlighted.AddListener((p, h) => home = h);
		Assert.True(world.simulator.StartSimulation());
		Assert.True(World.RunUntil(() => world.simulator.Complete));
		// An extra second after completion must not raise either counter past one.
		Host.Run(1, World.Dt);
		Assert.Equal((1, 1), (completed, boarded));
		var passenger = Get<Passenger>(world);
		Assert.Equal(V(3, 1), passenger.position);
		Assert.Same(home.transform, passenger.transform.parent);
		// The locomotive stops at 9,0, one cell short of the exit door at 10,0.
		Assert.Equal(V(9, 0), Get<Locomotive>(world).position);
		Assert.Equal(V(10, 0), Get<Door>(world, 3).position);
	}

	[Fact]
	public void AFailedLevelFlashesItsExitAndStoppingPutsEveryPieceBack() {
		using var w = new World();
		// With these two passenger colours, the run is expected to end in Failed.
		w.StandardLevel(PassengerColor.Red, PassengerColor.Blue);
		w.PlayIntro();
		var s = w.simulator;
		var pieces = w.level.GetPieces();
		// Records each piece's grid position and direction, to compare after StopSimulation.
		var start = pieces.ConvertAll(p => (p.position, p.direction));
		Door inner = Get<Door>(w, 2), outer = Get<Door>(w, 3);
		Assert.True(s.StartSimulation());
		Assert.True(World.RunUntil(() => s.Failed));
		// At the moment of failure neither door's red lights are on. Only the inner door's lights
		// turn on during the following wait.
		Assert.False(inner.redLights.activeSelf || outer.redLights.activeSelf);
		Assert.Equal(1, Count(s.GetComponent<AudioSource>(), "level_failed"));
		Assert.Equal(V(6, 0), Get<Locomotive>(w).position);
		Assert.True(World.RunUntil(() => inner.redLights.activeSelf, 2));
		var passenger = Get<Passenger>(w);
		// During the failed run the passenger is reparented away from the container;
		// StopSimulation must put it back.
		Assert.NotSame(w.level.container, passenger.transform.parent);
		Assert.True(s.StopSimulation());
		Assert.Equal(start, pieces.ConvertAll(p => (p.position, p.direction)));
		// After the reset every transform must sit exactly on its grid position.
		Assert.All(pieces, p => Assert.Equal(p.position.ToVector3(), p.transform.localPosition));
		Assert.Same(w.level.container, passenger.transform.parent);
	}

	[Fact]
	public void TheIntroDrivesTheTrainInThroughTheEntryDoors() {
		using var w = new World();
		w.StandardLevel();
		var s = w.simulator;
		var intro = 0;
		s.onIntroComplete.AddListener(() => intro++);
		w.Play();
		Host.Frame(World.Dt);
		Door outer = Get<Door>(w), inner = Get<Door>(w, 1);
		var loco = Get<Locomotive>(w).transform;
		// Before the intro advances, the locomotive waits off screen, left of x -5.
		Assert.True(loco.position.x < -5);
		Assert.True(s.StartSimulation());
		// A start requested during the intro is accepted but not run yet. It takes effect once the
		// intro ends, and onIntroComplete fires exactly once.
		Assert.False(s.Running);
		Assert.True(World.RunUntil(outer.IsOpen));
		Assert.True(World.RunUntil(() => s.Ready));
		Assert.Equal(1, intro);
		Assert.True(s.Running);
		// Once Ready, the outer door has closed behind the train while the inner door stays open.
		Assert.False(outer.IsOpen());
		Assert.True(inner.IsOpen());
		Assert.Equal(new Vector3(1, 0, 0), loco.position);
		// Disposed here before the loop builds its own worlds; the using declaration calls Dispose
		// again when the method returns.
		w.Dispose();
		// For x of 1 and 2, with x passed to both Row and Train, the intro must end with the
		// locomotive at world x.
		foreach (var x in new[] { 1, 2 }) {
			using var v = new World();
			v.NewLevel(8, 2);
			v.Curve(-3, -1);
			v.Row(-2, x);
			v.Door(-2, DoorType.OuterEntry, 1);
			v.Door(-1, DoorType.InnerEntry, 1);
			v.Train(x, x);
			v.PlayIntro();
			Assert.True(v.simulator.Ready);
			Assert.Equal(new Vector3(x, 0, 0), Get<Locomotive>(v).transform.position);
		}
	}

	[Fact]
	public void TheOutroStopsOnceAtTheCurveEndAndLeavesTheLevel() {
		using var w = new World();
		w.StandardLevel();
		var s = w.simulator;
		var c = w.controller;
		s.exitProgress = 10;
		w.Play();
		Get<TrackCurve>(w, 1).gameObject.SetActive(false);
		w.Curve(11, 1, 3.5f);
		// Hidden first, so the test can see level select still hidden right after the exit and
		// shown only once the transition finishes.
		c.levelSelect.SetActive(false);
		var exits = 0;
		c.onExitLevel.AddListener(() => exits++);
		Host.Frame(World.Dt);
		World.RunUntil(() => s.Ready);
		var loco = Get<Locomotive>(w);
		s.StartSimulation();
		Assert.True(World.RunUntil(() => s.Complete));
		// Cleared so that the count below covers only outro sounds.
		loco.audio.oneShots.Clear();
		Assert.True(World.RunUntil(() => !loco.driver.Driving));
		Assert.True(Get<Door>(w, 3).IsOpen());
		Assert.True(loco.transform.position.x > 12);
		// The train stops exactly once, past x 12 with the outer exit open, and the level has not
		// exited yet.
		Assert.Equal(1, Count(loco.audio, "train_stopping"));
		Assert.Equal(0, exits);
		Assert.True(World.RunUntil(() => exits == 1));
		Assert.False(c.levelSelect.activeSelf);
		Assert.True(World.RunUntil(() => c.levelSelect.activeSelf, 2));
		Assert.False(c.titleScreen.activeSelf);
	}

	[Fact]
	public void AWormholeCarriesTheTrainToItsTwinsSide() {
		using var w = new World();
		w.NewLevel(8, 2);
		w.Row(0, 2);
		w.Row(4, 7, 1);
		// The twins sit at 3,0 and 3,1, so the train reappears on the second row.
		w.Add<Wormhole>(3, 0).Twin = w.Add<Wormhole>(3, 1);
		w.Train(1);
		w.PlayIntro();
		var loco = Get<Locomotive>(w);
		w.simulator.StartSimulation();
		Assert.True(World.RunUntil(() => w.simulator.Failed));
		// The train fails at 8,1, with its carriage one unit behind in world x, after one wormhole
		// sound.
		Assert.Equal(V(8, 1), loco.position);
		Assert.Equal(new Vector3(8, 0, 1), loco.transform.position);
		Assert.Equal(new Vector3(7, 0, 1), Get<Carriage>(w).transform.position);
		Assert.Equal(1, Count(loco.audio, "train_moving_into_wormhole"));
	}

	[Fact]
	public void ASlimyCarriageRefusesCleanPassengersUntilStopped() {
		using var w = new World();
		w.NewLevel(8, 2);
		w.Row(0, 7);
		w.Train(1);
		w.Passenger(2, 1, PassengerColor.Red).slimy = true;
		w.Home(3, 1, PassengerColor.Red);
		var clean = w.Passenger(5, -1, PassengerColor.Blue);
		w.PlayIntro();
		var s = w.simulator;
		var carriage = Get<Carriage>(w);
		Carriage slimed = null;
		s.onCarriageSlimed.AddListener(c => slimed = c);
		s.StartSimulation();
		Assert.True(World.RunUntil(() => s.Failed));
		// The slimy red passenger slimes the carriage. The clean blue passenger is then never
		// picked up, so it stays at 5,-1 facing the camera.
		Assert.Same(carriage, slimed);
		Assert.True(carriage.Slimy);
		Assert.Equal(V(5, -1), clean.position);
		Assert.Equal(Passenger.FacingCamera, clean.transform.localRotation);
		s.StopSimulation();
		// StopSimulation clears the slime.
		Assert.False(carriage.Slimy);
	}

	[Fact]
	public void TwoPassengersEitherSideBounceOncePerCell() {
		using var w = new World();
		w.NewLevel(10, 3);
		w.Row(0, 9, 1);
		w.Train(2, 2, 1);
		var ps = new[] { w.Passenger(4, 2, PassengerColor.Red), w.Passenger(4, 0, PassengerColor.Blue) };
		w.PlayIntro();
		w.simulator.StartSimulation();
		// rises counts, per passenger, each change from local y at or below 0.01 to above it.
		int[] rises = { 0, 0 };
		bool[] up = { false, false };
		Assert.True(World.RunUntil(() => {
			for (var i = 0; i < 2; i++) {
				var now = ps[i].transform.localPosition.y > 0.01f;
				if (now && !up[i]) rises[i]++;
				up[i] = now;
			}
			return w.simulator.Failed;
		}));
		// The passengers at 4,2 and 4,0, on either side of the track, must each bounce exactly
		// once, and the train stops twice.
		Assert.Equal(new[] { 1, 1 }, rises);
		Assert.Equal(V(4, 0), ps[1].position);
		Assert.Equal(2, Count(Get<Locomotive>(w).audio, "train_stopping"));
	}

	[Fact]
	public void AnExactColourHomeBeatsAWildcardThenTheHigherPriority() {
		using var w = new World();
		w.NewLevel(8, 2);
		w.Row(0, 7);
		w.Train(1);
		var p = w.Passenger(2, 1, PassengerColor.Red);
		Home a = w.Home(3, 1, PassengerColor.Wildcard, 5), b = w.Home(3, -1, PassengerColor.Red);
		w.PlayIntro();
		var s = w.simulator;
		// Runs until the passenger stands on a home and records that cell. It then stops, so the
		// next run starts from the reset level.
		Vector2i Run() {
			s.StartSimulation();
			Assert.True(World.RunUntil(() => w.level.GetPieceAt<Home>(p.position)));
			var at = p.position;
			s.StopSimulation();
			return at;
		}
		// The exact red home b wins even though the wildcard a has priority 5.
		Assert.Equal(b.position, Run());
		Assert.Equal(PassengerColor.Wildcard, a.color);
		a.color = PassengerColor.Red;
		b.color = PassengerColor.Wildcard;
		b.priority = 9;
		// With the colours swapped, the exact red a still beats the wildcard b, despite b's
		// priority of 9.
		Assert.Equal(a.position, Run());
		b.color = PassengerColor.Red;
		// Now both homes are red, so b's priority of 9 beats a's 5.
		Assert.Equal(b.position, Run());
	}

	[Fact]
	public void ATrainCanMoveOnlyOntoAFullTrackTwoAhead() {
		using var w = new World();
		w.NewLevel(8, 2);
		w.Row(0, 1);
		w.Train(1);
		// The full track at 3,0 is the cell two ahead that decides CanATrainMove.
		var t = w.Track(3, 0, V(-1, 0), V(1, 0));
		w.Play();
		var s = w.simulator;
		Assert.True(s.CanATrainMove());
		t.type = TrackType.Partial;
		Assert.False(s.CanATrainMove());
		t.gameObject.SetActive(false);
		Assert.False(s.CanATrainMove());
		// A further row and train are added; CanATrainMove becomes true again while 3,0 is still
		// inactive.
		w.Row(0, 3, 1);
		w.Train(1, 1, 1);
		Assert.True(s.CanATrainMove());
	}

	[Fact]
	public void PiecesHideOffTheGridInTheIntroAndPastTheExitInTheOutro() {
		using var w = new World();
		w.StandardLevel();
		w.Play();
		Host.Frame(World.Dt);
		var s = w.simulator;
		var loco = Get<Locomotive>(w);
		var car = Get<Carriage>(w);
		// During the intro the locomotive starts hidden and appears while the carriage behind it
		// is still hidden.
		Assert.True(s.ShouldHide(loco));
		Assert.True(World.RunUntil(() => !s.ShouldHide(loco)));
		Assert.True(s.ShouldHide(car));
		Assert.True(World.RunUntil(() => s.Ready));
		s.StartSimulation();
		Assert.False(s.ShouldHide(loco) || s.ShouldHide(car));
		Assert.True(World.RunUntil(() => s.Complete));
		// At completion the locomotive is hidden past the exit first, and the carriage follows
		// within the limit of 1 passed to RunUntil.
		Assert.True(s.ShouldHide(loco));
		Assert.False(s.ShouldHide(car));
		Assert.True(World.RunUntil(() => s.ShouldHide(car), 1));
	}

	[Fact]
	public void FastForwardScalesTimeOnlyWhileRunning() {
		using var w = new World();
		w.StandardLevel();
		w.PlayIntro();
		var s = w.simulator;
		s.fastForwardTimeScale = 4;
		s.FastForward = true;
		// FastForward set before the run leaves timeScale at 1. Starting applies the stored 4, and
		// stopping resets timeScale and clears FastForward.
		Assert.Equal(1, Time.timeScale);
		s.StartSimulation();
		Assert.Equal(4, Time.timeScale);
		s.FastForward = false;
		Assert.Equal(1, Time.timeScale);
		s.FastForward = true;
		s.StopSimulation();
		Assert.Equal(1, Time.timeScale);
		Assert.False(s.FastForward);
	}
}
