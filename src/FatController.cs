/*
 * Swaps the menu screens behind a fade: Show starts Transition, which raises the fade's alpha to 1
 * over fadeDuration, activates only the chosen screen, then lowers the alpha back to 0. One
 * transition runs at a time, and Transitioning is true while it does.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Switches between the title screen, level select and credits behind a short fade, and holds the
/// shared assets.
/// </summary>
public class FatController : MonoBehaviour {

	public GameObject titleScreen;
	public GameObject levelSelect;
	public GameObject credits;
	public CanvasGroup fade;
	public float fadeDuration = 0.25f;
	public Sounds sounds;
	public LevelDatabase levels;
	public Strings strings;

	public UnityEvent onEnterLevel;
	public UnityEvent onExitLevel;

	Coroutine transition;

	public bool Transitioning => transition != null;

	void Awake() {
		// Falls back to the default language when the system language is unsupported; strings must
		// be assigned before Awake.
		strings.language = strings.IsSupported(Application.systemLanguage) ? Application.systemLanguage : strings.defaultLanguage;
	}

	public void Continue() {
		Show(levelSelect);
	}

	public void ShowTitleScreen() {
		Show(titleScreen);
	}

	public void ShowCredits() {
		Show(credits);
	}

	void Show(GameObject screen) {
		// A new request cancels the running fade, and the new one starts again from alpha near 0.
		if (transition != null) {
			StopCoroutine(transition);
		}
		transition = StartCoroutine(Transition(screen));
	}

	IEnumerator Transition(GameObject screen) {
		float elapsed = 0;
		while (elapsed < fadeDuration) {
			elapsed += Time.unscaledDeltaTime;
			fade.alpha = Mathf.Clamp01(elapsed / fadeDuration);
			yield return null;
		}
		titleScreen.SetActive(screen == titleScreen);
		levelSelect.SetActive(screen == levelSelect);
		credits.SetActive(screen == credits);
		while (elapsed > 0) {
			elapsed -= Time.unscaledDeltaTime;
			fade.alpha = Mathf.Clamp01(elapsed / fadeDuration);
			yield return null;
		}
		transition = null;
	}

}
