using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays out the active child buttons on an arc around this object, centred at rotationAtCenter
/// degrees (0 points right, counter-clockwise).
/// </summary>
public class LayoutMenu : MonoBehaviour {

	public float rotationAtCenter;
	public float radius = 150;
	public float angleBetween = 40;

	void Start() {
		var children = new List<RectTransform>();
		for (int i = 0; i < transform.childCount; i++) {
			var child = transform.GetChild(i).GetComponent<RectTransform>();
			if (child && child.gameObject.activeSelf) {
				children.Add(child);
			}
		}
		for (int i = 0; i < children.Count; i++) {
			var angle = (rotationAtCenter + (i - (children.Count - 1) * 0.5f) * angleBetween) * Mathf.Deg2Rad;
			children[i].anchoredPosition = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius;
		}
	}

}
