/*
 * Cubic easing curves on t clamped to 0–1, each running from 0 to 1; InOut passes 0.5 at 0.5.
 */
using UnityEngine;

public static class Easing {

	public static class Cubic {

		public static float Out(float t) {
			t = Mathf.Clamp01(t) - 1;
			return t * t * t + 1;
		}

		public static float InOut(float t) {
			t = Mathf.Clamp01(t);
			if (t < 0.5f) {
				return 4 * t * t * t;
			}
			t = 2 * t - 2;
			return t * t * t / 2 + 1;
		}

	}

}
