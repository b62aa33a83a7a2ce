using DG.Tweening;
using UnityEngine;

/// <summary>
/// Frames Camera.main on the level. Scale 1 with Offset zero is the fitted framing; a larger Scale
/// zooms in, and Offset pans in the camera's right/up plane.
/// </summary>
public class AutoSizeCamera : MonoBehaviour {

	public float margin = 1;
	public float distance = 20;
	public bool manual;
	public bool interactable = true;

	float fittedSize = 5;
	Level fittedLevel;

	public float Scale { get; set; } = 1;
	public Vector2 Offset { get; set; }

	void LateUpdate() {
		var level = FindObjectOfType<Level>();
		var camera = Camera.main;
		if (!level || !camera) {
			return;
		}
		// Manual keeps the fit of the open level as it is; a new level is always fitted.
		if (!manual || level != fittedLevel) {
			fittedLevel = level;
			fittedSize = Mathf.Max(level.height, level.width / camera.aspect) * 0.5f + margin;
		}
		var center = level.container.TransformPoint(new Vector3((level.width - 1) * 0.5f, 0, (level.height - 1) * 0.5f));
		var view = camera.transform;
		camera.orthographicSize = fittedSize / Scale;
		view.position = center + view.right * Offset.x + view.up * Offset.y - view.forward * distance;
	}

	public void ResetToOptimalScale(float duration, Ease ease) {
		ResetToScaleAndOffset(1, Vector2.zero, duration, ease);
	}

	public void ResetToScaleAndOffset(float scale, Vector2 offset, float duration, Ease ease) {
		DOTween.Kill(this);
		var startScale = Scale;
		var startOffset = Offset;
		DOTween.To(() => 0f, t => {
			Scale = Mathf.Lerp(startScale, scale, t);
			Offset = Vector2.Lerp(startOffset, offset, t);
		}, 1, duration).SetEase(ease).SetTarget(this);
	}

}
