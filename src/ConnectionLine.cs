/*
 * Lays a UI bar between two rect transforms: Layout centres it at their midpoint, stretches its
 * width to their distance and turns it along the line from start to end.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class ConnectionLine : MonoBehaviour {

	public RectTransform start;
	public RectTransform end;

	public void Layout() {
		var rect = GetComponent<RectTransform>();
		var delta = end.anchoredPosition - start.anchoredPosition;
		rect.anchoredPosition = (start.anchoredPosition + end.anchoredPosition) / 2;
		rect.sizeDelta = new Vector2(delta.magnitude, rect.sizeDelta.y);
		rect.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);
	}

}
