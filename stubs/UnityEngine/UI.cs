// Stand-in for the game engine's UI controls (UnityEngine.UI) and pointer events
// (UnityEngine.EventSystems): values that fire onValueChanged when they change; nothing is drawn.
using System;
using System.Collections;
using UnityEngine.Events;

namespace UnityEngine.UI {

	public class Selectable : MonoBehaviour {
		public bool interactable = true;

		/// <summary>Interactable, and every enabled CanvasGroup on it or above it allows interaction.</summary>
		public bool IsInteractable() {
			for (var t = transform; t != null; t = t.parent) {
				var group = t.GetComponent<CanvasGroup>();
				if (group && group.enabled && !group.interactable) return false;
			}
			return interactable;
		}
	}

	public class Button : Selectable {
		[Serializable] public class ButtonClickedEvent : UnityEvent {}
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Toggle : Selectable {
		[Serializable] public class ToggleEvent : UnityEvent<bool> {}
		public ToggleEvent onValueChanged = new ToggleEvent();
		bool on;

		public bool isOn {
			get { return on; }
			set { if (on != value) onValueChanged.Invoke(on = value); }
		}
	}

	public class Slider : Selectable {
		[Serializable] public class SliderEvent : UnityEvent<float> {}
		public SliderEvent onValueChanged = new SliderEvent();
		float current;

		/// <summary>
		/// No range or whole-number rounding is applied here, whereas Unity's Slider clamps the
		/// value between minValue and maxValue before storing it.
		/// </summary>
		public float value {
			get { return current; }
			set { if (current != value) onValueChanged.Invoke(current = value); }
		}
	}

	public class Dropdown : Selectable {
		[Serializable] public class DropdownEvent : UnityEvent<int> {}
		public DropdownEvent onValueChanged = new DropdownEvent();
		int current;

		/// <summary>
		/// Any int is stored here, whereas Unity's Dropdown clamps the value to the indices of its
		/// options.
		/// </summary>
		public int value {
			get { return current; }
			set { if (current != value) onValueChanged.Invoke(current = value); }
		}
	}

	public class InputField : Selectable {
		[Serializable] public class OnChangeEvent : UnityEvent<string> {}
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		string current = string.Empty;

		public string text {
			get { return current; }
			set { if (current != value) onValueChanged.Invoke(current = value); }
		}
	}

	public class Text : MonoBehaviour {
		public string text = string.Empty;
	}

	public class Image : MonoBehaviour {
		public float alpha { get; private set; } = 1;

		/// <summary>Fades alpha over the duration; at once when inactive or for no duration.</summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) {
			StopAllCoroutines();
			if (duration <= 0 || !isActiveAndEnabled) this.alpha = alpha;
			else StartCoroutine(Fade(alpha, duration, ignoreTimeScale));
		}

		IEnumerator Fade(float target, float duration, bool ignoreTimeScale) {
			var start = alpha;
			for (var elapsed = 0f; elapsed < duration; ) {
				elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
				alpha = Mathf.Lerp(start, target, elapsed / duration);
				yield return null;
			}
		}
	}
}

namespace UnityEngine.EventSystems {

	public class PointerEventData {
		public bool dragging;
		public Vector2 position;
	}

	public interface IEventSystemHandler {}
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
}
