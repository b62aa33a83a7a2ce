// Stand-in for the tween library (DG.Tweening): tweens that advance each frame of the engine
// stand-in, with loops, eases, and rewind and kill by target.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening {

	public enum Ease { Linear, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InOutSine }

	public enum LoopType { Restart, Yoyo }

	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public class Tween {
		internal object target;
		internal float duration, elapsed;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal Action<float> apply;

		/// <summary>Applies the tween after dt more seconds; false once it has finished.</summary>
		internal bool Advance(float dt) {
			if (target is UnityEngine.Object o && !o) return false;
			elapsed += dt;
			var loop = duration > 0 ? (int)(elapsed / duration) : int.MaxValue;
			var done = loops >= 0 && loop >= loops;
			var t = done ? 1 : (elapsed - loop * duration) / duration;
			if (loopType == LoopType.Yoyo && (done ? loops - 1 : loop) % 2 == 1) t = 1 - t;
			apply(Evaluate(ease, t));
			return !done;
		}

		static float Evaluate(Ease ease, float t) {
			switch (ease) {
			case Ease.InQuad: return t * t;
			case Ease.OutQuad: return 1 - (1 - t) * (1 - t);
			case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
			case Ease.InCubic: return t * t * t;
			case Ease.OutCubic: return 1 - Mathf.Pow(1 - t, 3);
			case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - 4 * Mathf.Pow(1 - t, 3);
			case Ease.InOutSine: return (1 - Mathf.Cos(t * Mathf.PI)) / 2;
			default: return t;
			}
		}
	}

	public class Tweener : Tween {}

	public static class DOTween {
		static readonly List<Tween> tweens = new List<Tween>();

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) {
			// The start value is read when the tween is made, whereas DOTween reads it when the
			// tween first starts up.
			var start = getter();
			return Add(new Tweener { duration = duration, apply = t => setter(start + (endValue - start) * t) });
		}

		/// <summary>Stops every tween on the target; returns how many.</summary>
		public static int Kill(object targetOrId) => tweens.RemoveAll(t => Equals(t.target, targetOrId));

		/// <summary>Puts every tween on the target back to its start; returns how many.</summary>
		public static int Rewind(object targetOrId) {
			// Rewound tweens keep playing here, whereas DOTween's Rewind also pauses them.
			var rewound = tweens.FindAll(t => Equals(t.target, targetOrId));
			foreach (var tween in rewound) {
				tween.elapsed = 0;
				tween.apply(0);
			}
			return rewound.Count;
		}

		internal static Tweener Add(Tweener tween) {
			tweens.Add(tween);
			return tween;
		}

		internal static void Step(float dt) {
			foreach (var tween in tweens.ToArray()) {
				if (tweens.Contains(tween) && !tween.Advance(dt)) tweens.Remove(tween);
			}
		}

		internal static void Clear() => tweens.Clear();
	}

	public static class TweenSettingsExtensions {
		public static T SetLoops<T>(this T tween, int loops, LoopType loopType) where T : Tween {
			tween.loops = loops;
			tween.loopType = loopType;
			return tween;
		}

		public static T SetEase<T>(this T tween, Ease ease) where T : Tween {
			tween.ease = ease;
			return tween;
		}

		public static T SetTarget<T>(this T tween, object target) where T : Tween {
			tween.target = target;
			return tween;
		}
	}

	public static class ShortcutExtensions {
		public static Tweener DOMoveY(this Transform target, float endValue, float duration) {
			// The start height is read at creation, as in To, not when the tween starts up.
			var start = target.position.y;
			return DOTween.Add(new Tweener { target = target, duration = duration, apply = t => {
				var position = target.position;
				position.y = start + (endValue - start) * t;
				target.position = position;
			} });
		}
	}
}
