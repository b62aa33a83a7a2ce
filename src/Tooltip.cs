/*
 * Hover tooltip for a Selectable. The group shows while the pointer is over an interactable
 * element, and it fades out on exit or when the element stops being interactable. A shared static
 * event lets only one tooltip show at a time: Show raises it and every other enabled tooltip hides
 * at once. The component disables itself on mobile.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

	class TooltipFocusEvent : UnityEngine.Events.UnityEvent<Tooltip> {}

	const float fadeOutTime = 0.3f;
	static TooltipFocusEvent onFocus = new TooltipFocusEvent();
	public CanvasGroup group;
	private bool over;
	private bool visible;
	private Coroutine fadeOut;
	private Selectable selectable;

	void Awake() {
		if (Application.isMobilePlatform) {
			enabled = false;
		}
	}

	void OnEnable () {
		selectable = GetComponent<Selectable>();
		over = false;
		visible = false;
		group.gameObject.SetActive(true);
		group.alpha = 0.0f;
		onFocus.AddListener(OnFocus);
	}

	void OnDisable () {
		onFocus.RemoveListener(OnFocus);
	}

	void LateUpdate() {
		if (group.alpha != 0) {
			// Inverts this object's scale so the tooltip keeps its size; a scale of 0.5 gives 2,
			// and the floor avoids dividing by zero.
			group.transform.localScale = new Vector3(1 / Mathf.Max(0.00001f, transform.localScale.x), 1 / Mathf.Max(0.00001f, transform.localScale.y), 1 / Mathf.Max(0.00001f, transform.localScale.z));
		}
		// Hides once the element stops being interactable, and shows when the pointer is already
		// resting on an element that becomes interactable.
		if (visible) {
			if (selectable.interactable == false) {
				Hide();
			}
		} else if (selectable.interactable && over) {
			Show();
		}
	}

	void OnFocus(Tooltip tooltip) {
		if (tooltip != this) {
			HideImmediately();
		}
	}

	void Show() {
		if (visible) {
			return;
		}
		StopFadeOut();
		group.alpha = 1;
		visible = true;
		onFocus.Invoke(this);
	}

	void Hide() {
		if (visible == false) {
			return;
		}
		StopFadeOut();
		StartFadeOut();
		visible = false;
	}

	void HideImmediately() {
		StopFadeOut();
		group.alpha = 0;
		visible = false;
	}

	public void OnPointerEnter(PointerEventData eventData) {
		if (eventData.dragging) {
			return;
		}
		over = true;
		if (selectable.interactable) {
			Show();
		}
	}

	public void OnPointerExit(PointerEventData eventData) {
		over = false;
		Hide();
	}

	void StartFadeOut() {
		fadeOut = StartCoroutine(FadeOut());
	}

	void StopFadeOut() {
		if (fadeOut != null) {
			StopCoroutine(fadeOut);
			fadeOut = null;
		}
	}

	System.Collections.IEnumerator FadeOut() {
		var elapsed = 0.0f;
		while (elapsed < fadeOutTime) {
			elapsed += Time.unscaledDeltaTime;
			// Alpha eases from 1 toward 0 over fadeOutTime in unscaled time.
			group.alpha = Easing.Cubic.Out(1 - elapsed / fadeOutTime);
			yield return null;
		}
		fadeOut = null;
	}

}
