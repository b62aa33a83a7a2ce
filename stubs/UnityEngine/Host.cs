// Stand-in for the game engine's player loop: frames, life-cycle messages, coroutines, Invoke
// timers and time. The host (the example, the tests) drives it with Host.Frame and Host.Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public static class Host {
		internal class Invocation {
			public MonoBehaviour owner;
			public string method;
			public float at;
		}

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal static readonly List<Event> events = new List<Event>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>Runs one frame of dt seconds (unscaled).</summary>
		public static void Frame(float dt = 1f / 60) {
			Time.Advance(dt);
			foreach (var b in Behaviours().Where(b => !b.started)) {
				if (!b.isActiveAndEnabled) continue;
				b.started = true;
				// A Start written as an IEnumerator only returns its iterator here and never runs,
				// whereas Unity runs such a Start as a coroutine.
				Send(b, "Start");
			}
			foreach (var b in Behaviours()) if (b.started && b.isActiveAndEnabled) Send(b, "Update");
			RunCoroutines(false);
			foreach (var invocation in invokes.Where(i => i.at <= Time.time).ToList()) {
				invokes.Remove(invocation);
				if (invocation.owner) Send(invocation.owner, invocation.method);
			}
			DG.Tweening.DOTween.Step(Time.deltaTime);
			foreach (var b in Behaviours()) if (b.started && b.isActiveAndEnabled) Send(b, "LateUpdate");
			// OnGUI runs once per queued event, so a frame with no events gets no OnGUI call,
			// unlike Unity, which also calls it for layout and repaint every frame.
			var queued = events.ToList();
			events.Clear();
			foreach (var e in queued) {
				Event.current = e;
				foreach (var b in Behaviours()) if (b.isActiveAndEnabled) Send(b, "OnGUI");
			}
			Event.current = null;
			RunCoroutines(true);
			Input.EndFrame();
		}

		/// <summary>Runs frames of dt seconds until the given time has passed.</summary>
		public static void Run(float seconds, float dt = 1f / 60) {
			for (var elapsed = 0f; elapsed < seconds - dt * 0.5f; elapsed += dt) Frame(dt);
		}

		/// <summary>Forgets every object and puts the engine's state back to its defaults.</summary>
		public static void Reset() {
			foreach (var go in objects) go.destroyed = true;
			objects.Clear();
			coroutines.Clear();
			invokes.Clear();
			events.Clear();
			DG.Tweening.DOTween.Clear();
			Time.Reset();
			Input.Reset();
			Application.Reset();
			Steamworks.SteamFriends.activatedOverlay = null;
		}

		internal static IEnumerable<MonoBehaviour> Behaviours() =>
			objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => b.enabled && b.awoken).ToList();

		internal static T Find<T>() where T : Object =>
			objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).FirstOrDefault();

		internal static object Send(object target, string name) {
			var type = target.GetType();
			if (!methods.TryGetValue((type, name), out var method)) {
				for (var t = type; t != null && method == null; t = t.BaseType) {
					method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				methods[(type, name)] = method;
			}
			try {
				return method?.Invoke(target, null);
			} catch (TargetInvocationException e) {
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		internal static void Activate(Component component) {
			if (!(component is Behaviour b)) return;
			if (!b.awoken) {
				b.awoken = true;
				Send(b, "Awake");
			}
			if (b.isActiveAndEnabled) Send(b, "OnEnable");
		}

		internal static void Deactivate(Behaviour b) {
			if (!b.awoken) return;
			Send(b, "OnDisable");
			StopCoroutines(c => c.owner == b);
		}

		internal static void HierarchyChanged(GameObject go, bool wasActive) {
			if (go.activeInHierarchy != wasActive) Propagate(go.transform, wasActive);
		}

		static void Propagate(Transform t, bool wasActive) {
			foreach (var component in t.gameObject.components.ToList()) {
				if (wasActive && component is Behaviour b && b.enabled) Deactivate(b);
				else if (!wasActive) Activate(component);
			}
			foreach (var child in t.children.ToList()) if (child.gameObject.activeSelf) Propagate(child, wasActive);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method) {
			var coroutine = new Coroutine { owner = owner, routine = routine, method = method };
			coroutines.Add(coroutine);
			Step(coroutine);
			return coroutine;
		}

		internal static void StopCoroutines(Predicate<Coroutine> match) {
			foreach (var c in coroutines.Where(c => match(c))) c.done = true;
			coroutines.RemoveAll(c => c.done);
		}

		static void Step(Coroutine c) {
			if (c.done) return;
			if (!c.routine.MoveNext()) {
				c.done = true;
				return;
			}
			var current = c.routine.Current;
			c.frame = Time.frameCount;
			c.endOfFrame = current is WaitForEndOfFrame;
			c.waitFor = current as Coroutine;
			c.realtime = current is WaitForSecondsRealtime;
			c.until = current is WaitForSeconds w ? Time.time + w.seconds
				: current is WaitForSecondsRealtime r ? Time.unscaledTime + r.seconds : 0;
		}

		static void RunCoroutines(bool endOfFrame) {
			foreach (var c in coroutines.ToList()) {
				if (c.done || c.endOfFrame != endOfFrame || !c.owner) continue;
				if (!endOfFrame && c.frame >= Time.frameCount) continue;
				if (c.waitFor != null && !c.waitFor.done) continue;
				if ((c.realtime ? Time.unscaledTime : Time.time) < c.until) continue;
				Step(c);
			}
			coroutines.RemoveAll(c => c.done);
		}
	}

	public class YieldInstruction {}

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal bool done, endOfFrame, realtime;
		internal int frame;
		internal float until;
		internal Coroutine waitFor;
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class WaitForSecondsRealtime {
		internal readonly float seconds;
		public WaitForSecondsRealtime(float time) { seconds = time; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction {}

	public static class Time {
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float timeScale = 1;
		public static int frameCount { get; private set; }

		internal static void Advance(float dt) {
			frameCount++;
			unscaledDeltaTime = dt;
			// No cap is applied here, unlike Unity, which clamps deltaTime to
			// Time.maximumDeltaTime.
			deltaTime = dt * timeScale;
			time += deltaTime;
			unscaledTime += dt;
		}

		internal static void Reset() {
			deltaTime = unscaledDeltaTime = time = unscaledTime = 0;
			timeScale = 1;
		}
	}
}
