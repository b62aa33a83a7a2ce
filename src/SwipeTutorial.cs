/*
 * Shows a hand on mobile, or a mouse pointer elsewhere, that repeatedly swipes from the active
 * track toward the tile just past the inner exit door. Animate moves the shared position field in
 * level-container space, and UpdateFingerIndicatorPosition projects it to the screen every frame.
 * Update calls AutoHide, which shows or hides the indicator from ShouldBeVisible and restarts
 * Animate when it appears. Level reset, undo and redo also restart Animate.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SwipeTutorial : MonoBehaviour {

	public Build build;
	public Level level;
	public Simulator simulator;
	public GameObject hand;
	public GameObject mouse;
	public GameObject mouseLeftButton;
	public Image[] images;
	public float durationPerTile;
	public float maxLength;
	public float pause;
	public float delayAfterDrawingTrack;
	private FatController controller;
	private GameObject indicator;
	private bool fingerWasDown;
	private bool delayingAfterTrackDrawn;
	private bool hasWaitedForTrackToBeDrawn;
	private float fingerLifted;
	private Vector2i exit;
	private Vector3 position;

	void OnEnable() {
		level.onReset.AddListener(OnLevelStateChange);
		level.onUndo.AddListener(OnLevelStateChange);
		level.onRedo.AddListener(OnLevelStateChange);
	}

	void OnDisable() {
		level.onReset.RemoveListener(OnLevelStateChange);
		level.onUndo.RemoveListener(OnLevelStateChange);
		level.onRedo.RemoveListener(OnLevelStateChange);
	}

	void Start() {
		controller = FindObjectOfType<FatController>();
		foreach (var door in level.GetPieces<Door>()) {
			if (door.Type == DoorType.InnerEntry) {
				position = door.position.ToVector3();
			} else if (door.Type == DoorType.InnerExit) {
				// The target is the tile one step beyond the exit door along its direction.
				exit = door.position + door.direction;
			}
		}
		indicator = Application.isMobilePlatform ? hand : mouse;
		hand.SetActive(false);
		mouse.SetActive(false);
		mouseLeftButton.SetActive(false);
		StartCoroutine("Animate");
		StartCoroutine("UpdateFingerIndicatorPosition");
	}

	void Update() {
		AutoHide();
	}

	void OnLevelStateChange() {
		if (ShouldBeVisible()) {
			StopCoroutine("Animate");
			StartCoroutine("Animate");
		}
	}

	/// <summary>
	/// This check has side effects and is polled every frame. After a finger lift that leaves more
	/// than two tracks, it hides the indicator for delayAfterDrawingTrack seconds. That delay
	/// happens once per component, because hasWaitedForTrackToBeDrawn stays set.
	/// </summary>
	bool ShouldBeVisible() {
		if (build.FingerIsDown) {
			fingerWasDown = true;
			return false;
		}
		if (fingerWasDown && hasWaitedForTrackToBeDrawn == false) {
			fingerWasDown = false;
			if (level.GetPieces<Track>().Count > 2) {
				fingerLifted = Time.time;
				delayingAfterTrackDrawn = true;
			}
		}
		if (delayingAfterTrackDrawn) {
			if (Time.time - fingerLifted < delayAfterDrawingTrack) {
				return false;
			}
			delayingAfterTrackDrawn = false;
			hasWaitedForTrackToBeDrawn = true;
		}
		if (controller.Transitioning) {
			return false;
		}
		if (simulator.Ready == false) {
			return false;
		}
		if (Input.GetButton("Horizontal") || Input.GetButton("Vertical")) {
			return false;
		}
		return true;
	}

	void AutoHide() {
		var visible = ShouldBeVisible();
		if (indicator.activeSelf != visible) {
			indicator.SetActive(visible);
			if (visible) {
				StopCoroutine("Animate");
				StartCoroutine("Animate");
			} else {
				StopCoroutine("Animate");
			}
		}
	}

	/// <summary>
	/// Realtime waits and unscaled time keep the animation running while the time scale is zero.
	/// </summary>
	IEnumerator Animate() {
		mouseLeftButton.SetActive(false);
		CrossFadeAlphaOnImages(0, 0, true);
		yield return new WaitForSecondsRealtime(pause);
		// Nothing is shown when the active track is already the exit tile or holds a door.
		if (build.ActiveTrack == exit || level.GetPieceAt<Door>(build.ActiveTrack) != null) {
			yield break;
		}
		var start = build.ActiveTrack.ToVector3();
		// Limits the swipe to maxLength: from (0,0) toward an exit at (5,0) with maxLength 3, the
		// end is (3,0) and the swipe lasts 3 × durationPerTile.
		var offset = Vector3.ClampMagnitude(exit.ToVector3() - start, maxLength);
		var end = start + offset;
		var duration = durationPerTile * offset.magnitude;
		while (enabled) {
			position = start;
			CrossFadeAlphaOnImages(1, pause, true);
			yield return new WaitForSecondsRealtime(pause);
			// The button graphic is on only while the pointer travels.
			mouseLeftButton.SetActive(true);
			float time = 0;
			while (time < duration) {
				time += Time.unscaledDeltaTime;
				var t = Mathf.Clamp01(time / duration);
				position = Vector3.Lerp(start, end, Easing.Cubic.InOut(t));
				yield return null;
			}
			position = end;
			mouseLeftButton.SetActive(false);
			CrossFadeAlphaOnImages(0, pause, true);
			yield return new WaitForSecondsRealtime(pause * 2);
		}
	}

	IEnumerator UpdateFingerIndicatorPosition() {
		while (enabled) {
			var worldPosition = level.container.transform.TransformPoint(position);
			var screenPosition = Camera.main.WorldToScreenPoint(worldPosition);
			indicator.transform.position = screenPosition;
			yield return null;
		}
	}

	void CrossFadeAlphaOnImages(float alpha, float duration, bool ignoreTimeScale) {
		foreach (var image in images) {
			image.CrossFadeAlpha(alpha, duration, ignoreTimeScale);
		}
	}

}
