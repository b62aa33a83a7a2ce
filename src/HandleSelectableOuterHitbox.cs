using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Widens the hit area of the buttons under this object: a press on the background within margin
/// of an interactable button is taken by the nearest such button, and the menu is told that the
/// press was not its own.
/// </summary>
public class HandleSelectableOuterHitbox : MonoBehaviour, IPointerDownHandler, IPointerClickHandler {

	public float margin = 20;

	Button taken;

	public bool HasStolenFocus => taken != null;

	public void OnPointerDown(PointerEventData eventData) {
		taken = null;
		var nearest = margin;
		foreach (var button in GetComponentsInChildren<Button>()) {
			var rect = (RectTransform)button.transform;
			var offset = eventData.position - (Vector2)rect.position;
			var gap = Mathf.Max(Mathf.Abs(offset.x) - rect.sizeDelta.x / 2, Mathf.Abs(offset.y) - rect.sizeDelta.y / 2);
			if (button.IsInteractable() && gap <= nearest) {
				taken = button;
				nearest = gap;
			}
		}
	}

	public void OnPointerClick(PointerEventData eventData) {
		if (taken) {
			taken.onClick.Invoke();
		}
	}

}
