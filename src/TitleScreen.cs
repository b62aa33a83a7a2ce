/*
 * Title screen that offers either one play prompt or three save-slot buttons, the slots when more
 * than one profile exists or forceMultipleSlots is set. Setup picks the layout on enable, on start
 * and on each profile change, and it does nothing until profiles are loaded. Every choice opens a
 * profile and then calls Continue, which makes the screen non-interactive and hands over to the
 * controller.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(AudioSource))]
public class TitleScreen : MonoBehaviour {

	public Sounds sounds;
	public CanvasGroup group;
	public Button background;
	public Button close;
	public RectTransform container;
	public RectTransform content;
	public GameObject play;
	public GameObject slots;
	public Button slotA;
	public Button slotB;
	public Button slotC;
	public Text slotADescription;
	public Text slotBDescription;
	public Text slotCDescription;

	public static bool forceMultipleSlots;

	private AudioSource audio;
	private FatController controller;
	private Profiles profiles;

	void Awake() {
		audio = GetComponent<AudioSource>();
		controller = FindObjectOfType<FatController>();
		profiles = FindObjectOfType<Profiles>();
	}

	void OnEnable() {
		background.onClick.AddListener(OpenDefaultSlot);
		close.onClick.AddListener(OpenDefaultSlot);
		slotA.onClick.AddListener(OpenSlotA);
		slotB.onClick.AddListener(OpenSlotB);
		slotC.onClick.AddListener(OpenSlotC);
		profiles.onChange.AddListener(Setup);
		Setup();
		// Zero offsets put the content's edges back on its anchors each time the screen opens.
		content.offsetMax = Vector3.zero;
		content.offsetMin = Vector3.zero;
		group.interactable = true;
	}

	void OnDisable() {
		background.onClick.RemoveListener(OpenDefaultSlot);
		close.onClick.RemoveListener(OpenDefaultSlot);
		slotA.onClick.RemoveListener(OpenSlotA);
		slotB.onClick.RemoveListener(OpenSlotB);
		slotC.onClick.RemoveListener(OpenSlotC);
		profiles.onChange.RemoveListener(Setup);
	}

	void Start() {
		Setup();
	}

	void Setup() {
		if (profiles.Loaded == false) {
			return;
		}
		if (forceMultipleSlots || profiles.Count > 1) {
			play.SetActive(false);
			slots.SetActive(true);
			background.interactable = false;
			close.interactable = false;
			SetSlotDescription(slotADescription, profiles.Preview("profile_1"));
			SetSlotDescription(slotBDescription, profiles.Preview("profile_2"));
			SetSlotDescription(slotCDescription, profiles.Preview("profile_3"));
		} else {
			play.SetActive(true);
			slots.SetActive(false);
			background.interactable = true;
			close.interactable = true;
		}
	}

	/// <summary>
	/// A missing or fresh profile gets an empty description.
	/// </summary>
	void SetSlotDescription(Text text, Profiles.Profile profile) {
		if (profile == null || profile.fresh) {
			text.text = string.Empty;
		} else {
			text.text = profile.description;
		}
	}

	void OnGUI() {
		// Any key release opens the default slot, but only while the single play prompt is showing
		// and the screen is still interactive.
		if (group.interactable == false || play.activeSelf == false) {
			return;
		}
		var e = Event.current;
		if (e.type == EventType.KeyUp) {
			if (Input.GetKeyUp(e.keyCode)) {
				OpenDefaultSlot();
			}
		}
	}

	void Continue() {
		// Clearing the flag and disabling the group stops repeated clicks or keys from opening a
		// slot twice; OnEnable turns interaction back on.
		forceMultipleSlots = false;
		group.interactable = false;
		controller.Continue();
		sounds.Play(sounds.button_click, audio);
	}

	void OpenDefaultSlot() {
		profiles.OpenDefault();
		Continue();
	}

	void OpenSlotA() {
		profiles.Open("profile_1");
		Continue();
	}

	void OpenSlotB() {
		profiles.Open("profile_2");
		Continue();
	}

	void OpenSlotC() {
		profiles.Open("profile_3");
		Continue();
	}

}
