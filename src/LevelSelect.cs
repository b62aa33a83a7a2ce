/*
 * CloseMenu hides the menu's canvas group and stops it from taking input.
 */
using System;
using UnityEngine;

public class LevelSelect : MonoBehaviour {

	[Serializable]
	public class UI {
		public CanvasGroup menu;
	}

	public UI ui;

	public void CloseMenu() {
		ui.menu.interactable = false;
		ui.menu.alpha = 0;
	}

}
