/*
 * Gamepad camera rig. The stick pans and the zoom axis scales an AutoSizeCamera set to manual. One
 * button tweens between this custom framing and the optimal one, another starts the level intro,
 * and another shows or hides the settings panel. Settings live in State, are edited through UI
 * controls and are stored in a file under the persistent data path: dropdown and text edits save
 * at once, slider edits after a short delay. Level objects are looked up on level entry and
 * cleared on exit, and the camera code does nothing while autoSize is null.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class TrailerCameraControls : MonoBehaviour {

	private enum TransitionEase {
		Linear,
		QuadraticIn,
		QuadraticOut,
		QuadraticInOut,
		CubicIn,
		CubicOut,
		CubicInOut
	}

	[Serializable]
	private class State {
		public TransitionEase toggleTransitionEase = TransitionEase.CubicInOut;
		public float toggleTransitionTime = 0.5f;
		public float analogueStickPanSmoothing = 0.5f;
		public float analogueStickPanSpeed = 0.5f;
		public float triggerZoomSmoothing = 0.5f;
		public float triggerZoomSpeed = 0.5f;
		/// <summary>
		/// Maps the serialized ease choice to a DOTween ease; Linear and any other value give
		/// Ease.Linear.
		/// </summary>
		public Ease GetTweenEase() {
			switch (toggleTransitionEase) {
			case TransitionEase.QuadraticIn: return Ease.InQuad;
			case TransitionEase.QuadraticOut: return Ease.OutQuad;
			case TransitionEase.QuadraticInOut: return Ease.InOutQuad;
			case TransitionEase.CubicIn: return Ease.InCubic;
			case TransitionEase.CubicOut: return Ease.OutCubic;
			case TransitionEase.CubicInOut: return Ease.InOutCubic;
			default: return Ease.Linear;
			}
		}
	}

	[Serializable]
	private class Persistence : FilePersistence<State> {
		public Persistence(string directory, string filename) : base(directory, filename) {}
	}

	public Sounds sounds;
	public GameObject container;
	[Header("Controls")]
	public Dropdown toggleTransitionEase;
	public InputField toggleTransitionTime;
	public Slider analogueStickPanSmoothing;
	public Slider analogueStickPanSpeed;
	public Slider triggerZoomSpeed;
	public Slider triggerZoomSmoothing;
	[Header("Parameters")]
	public float minimumAnalogueStickPanSmoothing;
	public float maximumAnalogueStickPanSmoothing;
	public float minimumAnalogueStickPanSpeed;
	public float maximumAnalogueStickPanSpeed;
	public float minimumTriggerZoomSmoothing;
	public float maximumTriggerZoomSmoothing;
	public float minimumTriggerZoomSpeed;
	public float maximumTriggerZoomSpeed;
	private Persistence persistence;
	private State state;
	private FatController controller;
	private AutoSizeCamera autoSize;
	private Game game;
	private Level level;
	private bool customCamera;
	private Vector2 panSpeed;
	private float zoomSpeed;
	private Vector2 customOffset;
	private float customScale;

	/// <summary>
	/// Control values are set here, before OnEnable adds listeners, so loading the file does not
	/// trigger a save; a null load result gives a default State.
	/// </summary>
	void Awake() {
		persistence = new Persistence(Application.persistentDataPath, "trailer_camera_controls");
		state = persistence.Load();
		if (state == null) {
			state = new State();
		}
		// The dropdown's option order must match TransitionEase, because its index is cast to the
		// enum.
		toggleTransitionEase.value = (int)state.toggleTransitionEase;
		toggleTransitionTime.text = state.toggleTransitionTime.ToString();
		analogueStickPanSmoothing.value = state.analogueStickPanSmoothing;
		analogueStickPanSpeed.value = state.analogueStickPanSpeed;
		triggerZoomSpeed.value = state.triggerZoomSpeed;
		triggerZoomSmoothing.value = state.triggerZoomSmoothing;
	}

	void OnEnable() {
		customCamera = true;
		toggleTransitionEase.onValueChanged.AddListener(SetToggleTransitionEaseTo);
		toggleTransitionTime.onValueChanged.AddListener(SetToggleTransitionTimeTo);
		analogueStickPanSmoothing.onValueChanged.AddListener(SetAnalogueStickPanSmoothingTo);
		analogueStickPanSpeed.onValueChanged.AddListener(SetAnalogueStickPanSpeedTo);
		triggerZoomSpeed.onValueChanged.AddListener(SetTriggerZoomSpeedTo);
		triggerZoomSmoothing.onValueChanged.AddListener(SetTriggerZoomSmoothingTo);
	}

	void OnDisable() {
		toggleTransitionEase.onValueChanged.RemoveListener(SetToggleTransitionEaseTo);
		toggleTransitionTime.onValueChanged.RemoveListener(SetToggleTransitionTimeTo);
		analogueStickPanSmoothing.onValueChanged.RemoveListener(SetAnalogueStickPanSmoothingTo);
		analogueStickPanSpeed.onValueChanged.RemoveListener(SetAnalogueStickPanSpeedTo);
		triggerZoomSpeed.onValueChanged.RemoveListener(SetTriggerZoomSpeedTo);
		triggerZoomSmoothing.onValueChanged.RemoveListener(SetTriggerZoomSmoothingTo);
	}

	void Start() {
		controller = FindObjectOfType<FatController>();
		controller.onEnterLevel.AddListener(OnEnterLevel);
		controller.onExitLevel.AddListener(OnExitLevel);
		// Flips the panel, so one left active in the scene starts hidden.
		ToggleControls();
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.JoystickButton3)) {
			ToggleControls();
		}
		if (Input.GetKeyDown(KeyCode.JoystickButton0)) {
			ToggleTransition();
		}
		if (Input.GetKeyDown(KeyCode.JoystickButton2)) {
			StartIntro();
		}
		if (customCamera) {
			UpdateCameraControls();
		}
	}

    void UpdateCameraControls() {
		if (autoSize == null) {
			return;
		}
		var newPanSpeed = new Vector2(TransformAnalogueStickValue(-Input.GetAxis("X axis")), TransformAnalogueStickValue(Input.GetAxis("Y axis")));
		// Slider settings are squared before lerping between the minimum and maximum, which gives
		// finer control at the low end: 0.5 gives 0.25 of the range. The smoothing factor is
		// scaled by frame time × 60, about 1 at 60 frames per second, and Mathf.Lerp clamps it to
		// 1.
		panSpeed = Vector2.Lerp(panSpeed, newPanSpeed, Mathf.Lerp(minimumAnalogueStickPanSmoothing, maximumAnalogueStickPanSmoothing, state.analogueStickPanSmoothing * state.analogueStickPanSmoothing * Time.unscaledDeltaTime * 60));
		var newZoomSpeed = Mathf.Lerp(minimumTriggerZoomSpeed, maximumTriggerZoomSpeed, state.triggerZoomSpeed * state.triggerZoomSpeed) * -Input.GetAxis("Zoom");
		zoomSpeed = Mathf.Lerp(zoomSpeed, newZoomSpeed, Mathf.Lerp(minimumTriggerZoomSmoothing, maximumTriggerZoomSmoothing, state.triggerZoomSmoothing * state.triggerZoomSmoothing * Time.unscaledDeltaTime * 60));
		autoSize.Offset += panSpeed * Time.unscaledDeltaTime;
		// Zoom is multiplicative: a zoomSpeed of 0.5 over 0.02 seconds multiplies Scale by 1.01.
		autoSize.Scale *= 1 + zoomSpeed * Time.unscaledDeltaTime;
	}

	void OnEnterLevel() {
		autoSize = FindObjectOfType<AutoSizeCamera>();
		game = FindObjectOfType<Game>();
		level = FindObjectOfType<Level>();
		autoSize.manual = true;
		customCamera = true;
		// Zeroed speeds start each level with no leftover pan or zoom motion.
		panSpeed = Vector2.zero;
		zoomSpeed = 0;
	}

	void OnExitLevel() {
		autoSize = null;
		game = null;
		level = null;
	}

	void ToggleControls() {
		container.SetActive(!container.activeSelf);
	}

	void ToggleTransition() {
		if (autoSize == null) {
			return;
		}
		// The custom framing is saved before tweening to the optimal view. Clearing customCamera
		// stops stick input from moving the camera until it is toggled back.
		if (customCamera) {
			customOffset = autoSize.Offset;
			customScale = autoSize.Scale;
			autoSize.ResetToOptimalScale(state.toggleTransitionTime, state.GetTweenEase());
			customCamera = false;
		} else {
			autoSize.ResetToScaleAndOffset(customScale, customOffset, state.toggleTransitionTime, state.GetTweenEase());
			customCamera = true;
		}
	}

	void StartIntro() {
		if (game == null) {
			return;
		}
		game.StartIntro(6.5f);
		// Starts the looping train sound on every locomotive the level returns.
		foreach (var locomotive in level.GetPieces<Locomotive>()) {
			sounds.Loop(sounds.train_going, locomotive.audio, false);
		}
	}

	void Save() {
		persistence.Save(state);
	}

	void SaveAfterDelay() {
		// Restarting the timer means a slider drag writes the file once, half a second after the
		// last change.
		CancelInvoke("Save");
		Invoke("Save", 0.5f);
	}

	void SetToggleTransitionEaseTo(int value) {
		state.toggleTransitionEase = (TransitionEase)value;
		Save();
	}

	void SetToggleTransitionTimeTo(string value) {
		float time;
		// Text that does not parse keeps the previous time.
		if (float.TryParse(value, out time)) {
			state.toggleTransitionTime = time;
			Save();
		}
	}

	void SetAnalogueStickPanSmoothingTo(float value) {
		state.analogueStickPanSmoothing = value;
		SaveAfterDelay();
	}

	void SetAnalogueStickPanSpeedTo(float value) {
		state.analogueStickPanSpeed = value;
		SaveAfterDelay();
	}

	void SetTriggerZoomSmoothingTo(float value) {
		state.triggerZoomSmoothing = value;
		SaveAfterDelay();
	}

	void SetTriggerZoomSpeedTo(float value) {
		state.triggerZoomSpeed = value;
		SaveAfterDelay();
	}

	float TransformAnalogueStickValue(float value) {
		return Mathf.Lerp(minimumAnalogueStickPanSpeed, maximumAnalogueStickPanSpeed, state.analogueStickPanSpeed * state.analogueStickPanSpeed) * value;
	}

}
