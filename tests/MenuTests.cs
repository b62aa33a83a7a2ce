/*
 * Tests UI helpers: tooltips, the swipe tutorial hint, trailer camera controls and the Floating
 * bob. Each component is added to an inactive GameObject and its references are filled in before
 * activation, so its startup code sees a complete setup. Input is driven by setting keys, buttons,
 * axes and mouse state around Host.Frame. Motion is sampled frame by frame and compared with
 * thresholds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class MenuTests {

	/// <summary>
	/// Builds a button whose Tooltip has a child CanvasGroup, wiring the group before the object
	/// activates.
	/// </summary>
	static Tooltip Tip() {
		var go = new GameObject("button");
		go.SetActive(false);
		go.AddComponent<Button>();
		var tip = go.AddComponent<Tooltip>();
		tip.group = new GameObject("tooltip").AddComponent<CanvasGroup>();
		tip.group.transform.SetParent(go.transform);
		go.SetActive(true);
		return tip;
	}

	/// <summary>
	/// Creates TrailerCameraControls with every public field whose name starts with max set to 1.
	/// Each public field of a Selectable subtype gets a new component of that type, and all of this
	/// happens before activation.
	/// </summary>
	static TrailerCameraControls Trailer(World w) {
		var go = new GameObject("trailer");
		go.SetActive(false);
		var c = go.AddComponent<TrailerCameraControls>();
		c.sounds = w.sounds;
		c.container = new GameObject("panel");
		foreach (var f in typeof(TrailerCameraControls).GetFields()) {
			if (f.Name.StartsWith("max")) f.SetValue(c, 1f);
			else if (f.FieldType.IsSubclassOf(typeof(Selectable))) f.SetValue(c, new GameObject(f.Name).AddComponent(f.FieldType));
		}
		go.SetActive(true);
		return c;
	}

	/// <summary>
	/// Holds the key for exactly one frame, then releases it.
	/// </summary>
	static void Press(KeyCode key) {
		Input.SetKey(key, true);
		Host.Frame(World.Dt);
		Input.SetKey(key, false);
	}

	/// <summary>Counts swings of at least 0.08 above y0 and back within 0.02 of it.</summary>
	static int Swings(IEnumerable<float> ys, float y0) {
		var n = 0;
		// Even n waits for a rise above y0+0.08 and odd n for a return below y0+0.02. With y0 0,
		// the values 0, 0.1, 0.01, 0.1 give n 3.
		foreach (var y in ys) if (n % 2 == 0 ? y > y0 + 0.08f : y < y0 + 0.02f) n++;
		return n;
	}

	[Fact]
	public void TooltipShowsOnHoverOneAtATimeAndFadesOut() {
		using var w = new World();
		var a = Tip();
		var b = Tip();
		var e = new PointerEventData();
		// An enter while dragging must not show the tooltip.
		a.OnPointerEnter(new PointerEventData { dragging = true });
		Host.Frame(World.Dt);
		Assert.Equal(0, a.group.alpha);
		a.OnPointerEnter(e);
		Assert.Equal(1, a.group.alpha);
		a.OnPointerExit(e);
		Host.Run(0.1f, World.Dt);
		// A tenth of a second after exit, the tooltip is mid-fade.
		Assert.InRange(a.group.alpha, 0.01f, 0.99f);
		b.OnPointerEnter(e);
		// Entering b hides a at once.
		Assert.Equal((0f, 1f), (a.group.alpha, b.group.alpha));
		var button = b.GetComponent<Button>();
		button.interactable = false;
		Host.Run(0.36f, World.Dt);
		// Disabling the button fades b out within 0.36s. Re-enabling it restores full alpha within
		// a frame, without a new enter.
		Assert.Equal(0, b.group.alpha);
		button.interactable = true;
		Host.Frame(World.Dt);
		Assert.Equal(1, b.group.alpha);
		Application.isMobilePlatform = true;
		// On mobile a newly made tooltip disables itself.
		Assert.False(Tip().enabled);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void SwipeHintRunsFromTheActiveTrackTowardsTheExitWhenNothingElseGoesOn(bool phone) {
		using var w = new World();
		Application.isMobilePlatform = phone;
		new GameObject("camera").AddComponent<Camera>();
		w.StandardLevel();
		// Removes track cells with x 3 to 6, leaving a gap for the hint to draw across.
		foreach (var t in w.level.container.GetComponentsInChildren<Track>(true)) if (t.position.x is > 2 and < 7) Object.Destroy(t.gameObject);
		var go = new GameObject("swipe");
		go.SetActive(false);
		var s = go.AddComponent<SwipeTutorial>();
		s.build = go.AddComponent<Build>();
		s.build.level = s.level = w.level;
		s.simulator = w.simulator;
		s.hand = new GameObject("hand");
		s.mouse = new GameObject("mouse");
		s.mouseLeftButton = new GameObject("button");
		s.images = new[] { s.mouse.AddComponent<Image>() };
		(s.durationPerTile, s.maxLength, s.pause, s.delayAfterDrawingTrack) = (0.1f, 3, 0.2f, 1);
		go.SetActive(true);
		var hint = phone ? s.hand : s.mouse;
		void Shown(bool shown) {
			Host.Frame(World.Dt);
			Assert.Equal(shown, hint.activeSelf);
		}
		w.Play();
		Shown(false);
		World.RunUntil(() => w.simulator.Ready);
		var xs = new List<float>();
		for (var i = 0; i < 60; i++) {
			Shown(true);
			xs.Add(hint.transform.position.x);
		}
		Assert.False((phone ? s.mouse : s.hand).activeSelf);
		// Over 60 frames the hint's x must span 784 to 1000.
		Assert.Equal(640 + 2 * 72, xs.Min(), 1);
		Assert.Equal(640 + 5 * 72, xs.Max(), 1);
		// Horizontal input hides the hint only while it is held.
		Input.SetButton("Horizontal", true);
		Shown(false);
		Input.SetButton("Horizontal", false);
		Shown(true);
		// Continue hides the hint, and it is shown again within 0.6s.
		w.controller.Continue();
		Shown(false);
		Host.Run(0.6f, World.Dt);
		Shown(true);
		Input.SetMouseButton(0, true);
		Shown(false);
		Input.SetMouseButton(0, false);
		// After a mouse press and release, the hint stays hidden through 0.9s and is back by 1.0s,
		// matching delayAfterDrawingTrack of 1.
		Host.Run(0.9f, World.Dt);
		Shown(false);
		Host.Run(0.1f, World.Dt);
		Shown(true);
		// A press right after it reappears hides it only while held.
		Input.SetMouseButton(0, true);
		Shown(false);
		Input.SetMouseButton(0, false);
		Shown(true);
	}

	[Fact]
	public void TrailerControlsToggleFramingPanZoomReplayTheIntroAndKeepTheirSettings() {
		using var w = new World();
		var camera = new GameObject("camera");
		camera.AddComponent<Camera>();
		var auto = camera.AddComponent<AutoSizeCamera>();
		var c = Trailer(w);
		w.StandardLevel();
		w.PlayIntro();
		// The panel starts hidden, and the camera is put in manual mode.
		Assert.False(c.container.activeSelf);
		Assert.True(auto.manual);
		Press(KeyCode.JoystickButton3);
		Assert.True(c.container.activeSelf);
		c.toggleTransitionEase.value = 1;
		c.toggleTransitionTime.text = "1";
		// The unparsable x must leave the earlier time of 1, as the last assert shows.
		c.toggleTransitionTime.text = "x";
		Input.SetAxis("X axis", 1);
		Input.SetAxis("Zoom", -1);
		Host.Run(0.5f, World.Dt);
		Input.SetAxis("X axis", 0);
		Input.SetAxis("Zoom", 0);
		Host.Run(1, World.Dt);
		var (scale, offset) = (auto.Scale, auto.Offset);
		// Panning and zooming leave offset x below 0 and scale above 1.
		Assert.True(offset.x < 0 && scale > 1);
		Press(KeyCode.JoystickButton0);
		Host.Run(0.48f, World.Dt);
		// After 0.48s the scale has moved a quarter of the way from the stored scale toward 1.
		Assert.Equal(scale + (1 - scale) / 4, auto.Scale, 3);
		Host.Run(0.6f, World.Dt);
		Assert.Equal((1f, Vector2.zero), (auto.Scale, auto.Offset));
		// The default framing gives an orthographic size of 2.25 plus the margin.
		Assert.Equal(4.5f / 2 + auto.margin, camera.GetComponent<Camera>().orthographicSize, 3);
		Press(KeyCode.JoystickButton0);
		Host.Run(1.1f, World.Dt);
		// A second press returns to the stored pan and zoom.
		Assert.Equal((scale, offset), (auto.Scale, auto.Offset));
		var train = w.level.GetPieces<Locomotive>()[0].audio;
		Press(KeyCode.JoystickButton2);
		Assert.False(w.simulator.Ready);
		Assert.True(train.isPlaying && train.loop && train.clip.name == "train_going");
		c.analogueStickPanSpeed.value = 0.9f;
		// An instance made right away still shows the default 0.5.
		Assert.Equal(0.5f, Trailer(w).analogueStickPanSpeed.value);
		Host.Run(0.6f, World.Dt);
		var d = Trailer(w);
		// One made 0.6s later reads back the ease, the time and the pan speed.
		Assert.Equal((1, "1", 0.9f), (d.toggleTransitionEase.value, d.toggleTransitionTime.text, d.analogueStickPanSpeed.value));
	}

	[Fact]
	public void FloatingBobsTheObjectAndEachChildUntilDisabled() {
		using var w = new World(false);
		var go = new GameObject("floating");
		go.SetActive(false);
		var child = new GameObject("child").transform;
		child.SetParent(go.transform);
		go.AddComponent<Floating>().floatingChildren = new[] { child };
		go.SetActive(true);
		var all = new[] { go.transform, child };
		var y = all.Select(t => t.position.y).ToArray();
		List<float>[] Record(float seconds) {
			var ys = all.Select(t => new List<float>()).ToArray();
			for (var t = 0f; t < seconds; t += World.Dt) {
				Host.Frame(World.Dt);
				for (var i = 0; i < 2; i++) ys[i].Add(all[i].position.y);
			}
			return ys;
		}
		// Over 14 seconds the object and its child each reach at least three threshold crossings.
		Assert.All(Record(14), ys => Assert.True(Swings(ys, 0) >= 3));
		go.SetActive(false);
		var still = Record(1);
		go.SetActive(true);
		var again = Record(5);
		for (var i = 0; i < 2; i++) {
			// While disabled both stay at their starting y. Once re-enabled they bob around that y
			// again within 5 seconds.
			Assert.All(still[i], v => Assert.Equal(y[i], v));
			Assert.True(Swings(again[i], y[i]) >= 1);
		}
	}
}
