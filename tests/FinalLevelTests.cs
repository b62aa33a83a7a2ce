/*
 * Checks the final level's three solves against a simulated world. Build assembles the standard
 * level with a FinalLevel, its obstacles, its monolith displays and a hidden credits curve, then
 * starts play. Progress then seeds saved progress before the next frame runs. Solve and
 * ExitProgress drive the simulator and read the train's progress at level exit. Each test ends
 * with a later visit that is checked after a single frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using C = FinalLevel.SecretObstacleRaiseCondition;

public class FinalLevelTests {

	/// <summary>
	/// The obstacle is created inactive, so AddComponent does not activate SecretObstacle before
	/// its lights child is assigned.
	/// </summary>
	static SecretObstacle Obstacle(Transform parent, float x) {
		var go = new GameObject("obstacle");
		go.SetActive(false);
		go.transform.SetParent(parent);
		go.transform.localPosition = new Vector3(x, 0, 1);
		var o = go.AddComponent<SecretObstacle>();
		o.lights = new GameObject("lights");
		o.lights.transform.SetParent(go.transform);
		return o;
	}

	/// <summary>The standard level as the final level; obstacles on track at (4, 1), (5, 1) (outside the container) and (6, 1).</summary>
	static FinalLevel Build(World w, bool outer = false, bool slimy = false) {
		new GameObject("camera").AddComponent<Camera>().gameObject.AddComponent<AutoSizeCamera>();
		var ui = new GameObject("ui");
		// The UI stays inactive until LevelUI has its return button, so its activation finds the
		// button already set.
		ui.SetActive(false);
		ui.AddComponent<LevelUI>().returnToLevelSelect = new GameObject("return").AddComponent<Button>();
		ui.SetActive(true);
		w.StandardLevel();
		w.level.gameObject.scene.name = "final";
		w.Row(4, 6, 1);
		var f = w.level.gameObject.AddComponent<FinalLevel>();
		f.sounds = w.sounds;
		(f.durationForCameraZoom, f.delayBeforeSecretEnding, f.delayBetweenLightingObstacles, f.delayBetweenObstaclesAndDisplays, f.delayBetweenWarpingDisplays) = (1, 0.5f, 0.5f, 1, 0.5f);
		var elsewhere = new GameObject("elsewhere").transform;
		// elsewhere sits at x 1, so the slimed obstacle at local x 4 lands one unit further right,
		// which is how it reaches (5, 1) outside the container.
		elsewhere.position = new Vector3(1, 0, 0);
		f.obstaclesForOuterFourPassengers = new[] { Obstacle(w.level.container, 4) };
		f.obstaclesForFirstCarriageSlimed = new[] { Obstacle(elsewhere, 4) };
		f.obstaclesForOther = new[] { Obstacle(w.level.container, 6) };
		var monoliths = new GameObject("monoliths").transform;
		f.secretSolutionDisplays = new[] { Display(monoliths), Display(monoliths) };
		f.creditsTrackCurve = w.Curve(11, 1, 20);
		// The credits curve is switched off before Play, and the later-visit checks expect it to
		// be swapped in for regularTrackCurve.
		f.creditsTrackCurve.gameObject.SetActive(false);
		w.Play();
		f.regularTrackCurve = w.level.GetPieces<TrackCurve>()[1];
		f.firstCarriage = w.level.GetPieces<Carriage>()[0];
		var p = w.level.GetPieces<Passenger>()[0];
		p.slimy = slimy;
		// Only when outer is set does the outer-four list hold the passenger, and that is how a
		// case meets OuterFourPassengers.
		f.outerFourPassengers = outer ? new[] { p } : new Passenger[0];
		return f;
	}

	static SecretSolutionDisplay Display(Transform parent) {
		var go = new GameObject("display");
		go.transform.SetParent(parent);
		return go.AddComponent<SecretSolutionDisplay>();
	}

	static void Progress(World w, int secrets, C first = C.None, C second = C.None, int shown = 0) {
		var p = w.progress;
		for (var i = 0; i < secrets; i++) p.CompleteSecretSolution("level_" + i);
		(p.FinalLevelFirstConditionMet, p.FinalLevelSecondConditionMet) = (first, second);
		if (shown > 0) p.ShowedIntroForFinalLevelTwoMonoliths();
		if (shown > 1) p.ShowedIntroForFinalLevelFourMonoliths();
	}

	/// <summary>
	/// One frame runs before Ready is polled, then the run starts and the code waits for Complete;
	/// each Assert.True fails the test if RunUntil returns false.
	/// </summary>
	static void Solve(World w) {
		Host.Frame(World.Dt);
		Assert.True(World.RunUntil(() => w.simulator.Ready));
		Assert.True(w.simulator.StartSimulation());
		Assert.True(World.RunUntil(() => w.simulator.Complete));
	}

	static int ExitProgress(World w) {
		var at = -1;
		w.controller.onExitLevel.AddListener(() => at = w.simulator.Trains[0].progress);
		Assert.True(World.RunUntil(() => at >= 0));
		return at;
	}

	static float Y(Component c) => c.transform.localPosition.y;

	[Fact]
	public void TheFirstSolveRecordsItsConditionAndRaisesItsObstacles() {
		// Each row pairs a passenger setup with the condition it should meet: an outer passenger
		// wins over slimy, slimy alone gives FirstCarriageSlimed, and neither gives Other.
		foreach (var (outer, slimy, met) in new[] { (true, true, C.OuterFourPassengers), (false, true, C.FirstCarriageSlimed), (false, false, C.Other) }) {
			using var w = new World();
			var f = Build(w, outer, slimy);
			var rise = met == C.OuterFourPassengers;
			Progress(w, rise ? 2 : 0);
			Solve(w);
			Assert.Equal(met, w.progress.FinalLevelFirstConditionMet);
			var o = f.obstaclesForOuterFourPassengers[0];
			Assert.Equal(rise, o.gameObject.activeSelf);
			// A raised obstacle starts at y -2 and replaces the track at (4, 1); by level exit it
			// has risen to y 0, and exit progress is 10 rather than 5.
			Assert.Equal(rise ? -2 : 0, Y(o));
			Assert.Equal(!rise, w.level.GetPieceAt<Track>(new Vector2i(4, 1)));
			Assert.Equal(rise ? 10 : 5, ExitProgress(w));
			Assert.Equal(0, Y(o));
		}
		using var v = new World();
		var g = Build(v);
		// A later visit with FirstCarriageSlimed already recorded shows its obstacle up at once,
		// standing on (5, 1) in place of track.
		Progress(v, 2, C.FirstCarriageSlimed, shown: 1);
		Host.Frame(World.Dt);
		var ob = g.obstaclesForFirstCarriageSlimed[0];
		Assert.Equal(0, Y(ob));
		Assert.Same(ob, v.level.GetPieceAt<SecretObstacle>(new Vector2i(5, 1)));
		Assert.False(v.level.GetPieceAt<Track>(new Vector2i(5, 1)));
	}

	[Fact]
	public void TheSecondSolveLowersTheDisplaysAndTheNextVisitSwapsTheCurves() {
		using (var w = new World()) {
			var d = Build(w).secretSolutionDisplays;
			Progress(w, 2, C.OuterFourPassengers, shown: 1);
			Solve(w);
			Assert.Equal(C.Other, w.progress.FinalLevelSecondConditionMet);
			Assert.Contains(w.simulator.GetComponent<AudioSource>().oneShots, c => c.name == "monolith_lower");
			// After 0.16 s the first display has not moved yet and starts down within 0.1 s more;
			// the second starts only after that, within a further 0.21 s.
			Host.Run(0.16f, World.Dt);
			Assert.Equal(0, Y(d[0]));
			Assert.True(World.RunUntil(() => Y(d[0]) < 0, 0.1f));
			Assert.Equal(0, Y(d[1]));
			Assert.True(World.RunUntil(() => Y(d[1]) < 0, 0.21f));
			Assert.Equal(10, ExitProgress(w));
			Assert.Equal(-2, Y(d[1]));
		}
		using var v = new World();
		var f = Build(v);
		// With four secrets and both conditions recorded, the next visit has the slimed obstacle
		// up and the Other obstacle at y -2, the credits curve replaces the regular one, and the
		// four-monolith intro is marked as shown.
		Progress(v, 4, C.FirstCarriageSlimed, C.Other, 1);
		Host.Frame(World.Dt);
		Assert.Equal(0, Y(f.obstaclesForFirstCarriageSlimed[0]));
		Assert.Equal(-2, Y(f.obstaclesForOther[0]));
		Assert.False(f.regularTrackCurve.gameObject.activeSelf);
		Assert.True(f.creditsTrackCurve.gameObject.activeSelf);
		Assert.True(v.progress.HasShownIntroForFinalLevelFourMonoliths());
	}

	[Fact]
	public void TheThirdSolvePlaysTheSecretEndingAndLaterVisitsRaiseNothing() {
		using (var w = new World()) {
			var f = Build(w);
			Progress(w, 4, C.FirstCarriageSlimed, C.Other, 2);
			Solve(w);
			Assert.True(w.simulator.Running);
			Assert.False(Object.FindObjectOfType<LevelUI>().returnToLevelSelect.gameObject.activeSelf);
			SecretObstacle a = f.obstaclesForFirstCarriageSlimed[0], b = f.obstaclesForOther[0];
			var d = f.secretSolutionDisplays;
			var events = new System.Func<bool>[] { () => a.lights.activeSelf, () => b.lights.activeSelf,
				() => !a.gameObject.activeSelf, () => !b.gameObject.activeSelf, () => !d[0].gameObject.activeSelf, () => !d[1].gameObject.activeSelf };
			var order = new System.Collections.Generic.List<int>();
			// Each event is recorded on the first frame it holds, so order gives the sequence:
			// both lights come on, then both obstacles are hidden, then both displays are hidden,
			// all within 5 s.
			Assert.True(World.RunUntil(() => {
				for (var i = 0; i < events.Length; i++) if (!order.Contains(i) && events[i]()) order.Add(i);
				return order.Count == events.Length;
			}, 5));
			Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, order);
			var camera = Object.FindObjectOfType<AutoSizeCamera>();
			Assert.Equal(0.75f, camera.Scale, 3);
			Assert.False(camera.interactable);
			Assert.Contains(w.simulator.GetComponent<AudioSource>().oneShots, c => c.name == "secret_ending");
			Assert.True(w.progress.HasCompletedFinalLevelWithFourMonoliths());
			Assert.True(Credits.warp);
			Assert.True(World.RunUntil(() => w.controller.credits.activeSelf, 10));
			Assert.True(w.controller.credits.GetComponent<Credits>().warpEffect.activeSelf);
		}
		using var v = new World();
		var g = Build(v);
		Progress(v, 4, C.FirstCarriageSlimed, C.Other, 2);
		v.progress.CompletedFinalLevelWithFourMonoliths();
		Host.Frame(World.Dt);
		// Once the four-monolith ending is recorded, a visit hides the monoliths parent and leaves
		// no SecretObstacle pieces.
		Assert.False(g.secretSolutionDisplays[0].transform.parent.gameObject.activeSelf);
		Assert.Empty(v.level.GetPieces<SecretObstacle>());
	}
}
