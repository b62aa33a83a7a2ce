// Stand-in for the game engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour, ScriptableObject): own code written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {

	public class Object {
		string objectName;
		internal bool destroyed;

		public string name {
			get { return this is Component c ? c.gameObject.name : objectName; }
			set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
		}

		internal virtual bool IsDestroyed => destroyed;

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.IsDestroyed;

		public static implicit operator bool(Object o) => !IsNull(o);

		public static bool operator ==(Object a, Object b) {
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);

		public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

		public override int GetHashCode() => base.GetHashCode();

		public override string ToString() => name;

		/// <summary>
		/// Objects are marked destroyed at once here, so they compare equal to null straight after
		/// the call, whereas Unity delays destruction until after the current frame's Update loop.
		/// </summary>
		public static void Destroy(Object o) {
			if (IsNull(o)) return;
			if (o is GameObject go) {
				go.SetActive(false);
				go.transform.SetParent(null, false);
				foreach (var t in go.transform.GetComponentsInChildren<Transform>(true)) t.gameObject.destroyed = true;
			} else if (o is Component c) {
				if (c is Behaviour b) b.enabled = false;
				c.gameObject.components.Remove(c);
				o.destroyed = true;
			} else {
				o.destroyed = true;
			}
		}

		public static T FindObjectOfType<T>() where T : Object => Host.Find<T>();
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		bool active = true;
		public Scene scene;

		/// <summary>
		/// An unnamed object is called GameObject here, whereas Unity's parameterless constructor
		/// names it New Game Object.
		/// </summary>
		public GameObject(string name = "GameObject") {
			this.name = name;
			var t = new Transform();
			t.owner = this;
			components.Add(t);
			Host.objects.Add(this);
		}

		public Transform transform => (Transform)components[0];
		public bool activeSelf => active;
		public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type) {
			foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				if (GetComponent(require.m_Type0) == null) AddComponent(require.m_Type0);
			}
			if (typeof(Transform).IsAssignableFrom(type)) {
				if (type.IsInstanceOfType(transform)) return transform;
				var replacement = (Transform)Activator.CreateInstance(type, true);
				replacement.TakeOver(transform);
				components[0] = replacement;
				return replacement;
			}
			var component = (Component)Activator.CreateInstance(type, true);
			component.owner = this;
			components.Add(component);
			Serialiser.Fill(component);
			if (activeInHierarchy) Host.Activate(component);
			return component;
		}

		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public void SetActive(bool value) {
			if (value == active) return;
			var was = activeInHierarchy;
			active = value;
			Host.HierarchyChanged(this, was);
		}
	}

	public class Component : Object {
		internal GameObject owner;

		public GameObject gameObject => owner;
		public Transform transform => owner.transform;

		internal override bool IsDestroyed => destroyed || owner.destroyed;

		public T GetComponent<T>() => owner.GetComponent<T>();

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			var found = new List<T>();
			Collect(transform, found, includeInactive);
			return found.ToArray();
		}

		static void Collect<T>(Transform t, List<T> found, bool includeInactive) {
			if (!includeInactive && !t.gameObject.activeInHierarchy) return;
			found.AddRange(t.gameObject.components.OfType<T>());
			foreach (var child in t.children.ToArray()) Collect(child, found, includeInactive);
		}
	}

	public class Behaviour : Component {
		bool isEnabled = true;
		internal bool awoken, started;

		public bool enabled {
			get { return isEnabled; }
			set {
				if (isEnabled == value) return;
				isEnabled = value;
				if (!awoken || !gameObject.activeInHierarchy) return;
				if (value) Host.Send(this, "OnEnable");
				else Host.Deactivate(this);
			}
		}

		public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy && !IsDestroyed;
	}

	public class MonoBehaviour : Behaviour {

		public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine, null);

		public Coroutine StartCoroutine(string methodName) => Host.StartCoroutine(this, (IEnumerator)Host.Send(this, methodName), methodName);

		public void StopCoroutine(Coroutine routine) => Host.StopCoroutines(c => c == routine);

		public void StopCoroutine(IEnumerator routine) => Host.StopCoroutines(c => c.routine == routine);

		public void StopCoroutine(string methodName) => Host.StopCoroutines(c => c.owner == this && c.method == methodName);

		public void StopAllCoroutines() => Host.StopCoroutines(c => c.owner == this);

		public void Invoke(string methodName, float time) => Host.invokes.Add(new Host.Invocation { owner = this, method = methodName, at = Time.time + time });

		public void CancelInvoke(string methodName) => Host.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
	}

	public class ScriptableObject : Object {

		public static T CreateInstance<T>() where T : ScriptableObject {
			var instance = (T)Activator.CreateInstance(typeof(T), true);
			Serialiser.Fill(instance);
			Host.Send(instance, "Awake");
			Host.Send(instance, "OnEnable");
			return instance;
		}
	}

	/// <summary>Fills null serialised fields with empty values, as the engine's serialiser does.</summary>
	static class Serialiser {

		public static void Fill(object target, int depth = 0) {
			for (var type = target.GetType(); type != null && type != typeof(object); type = type.BaseType) {
				foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
					if (field.GetValue(target) != null) continue;
					var value = Create(field.FieldType);
					if (value == null) continue;
					if (depth < 5 && value.GetType().IsClass && !(value is string) && !(value is Array)) Fill(value, depth + 1);
					field.SetValue(target, value);
				}
			}
		}

		static object Create(Type type) {
			if (type == typeof(string)) return string.Empty;
			if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
			if (type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null) {
				return Activator.CreateInstance(type);
			}
			return null;
		}
	}
}

namespace UnityEngine.SceneManagement {

	public struct Scene {
		public string name;
	}
}
