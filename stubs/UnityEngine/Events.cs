// Stand-in for the game engine's events (UnityEngine.Events): listeners added, removed and invoked.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {

	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase<TAction> where TAction : Delegate {
		/// <summary>
		/// Holds only listeners added in code; Unity's events also call persistent listeners set in
		/// the inspector.
		/// </summary>
		protected readonly List<TAction> listeners = new List<TAction>();

		public void AddListener(TAction call) => listeners.Add(call);

		public void RemoveListener(TAction call) => listeners.RemoveAll(l => l.Equals(call));
	}

	[Serializable]
	public class UnityEvent : UnityEventBase<UnityAction> {
		public void Invoke() {
			foreach (var listener in listeners.ToArray()) listener();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>> {
		public void Invoke(T0 arg0) {
			foreach (var listener in listeners.ToArray()) listener(arg0);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase<UnityAction<T0, T1>> {
		public void Invoke(T0 arg0, T1 arg1) {
			foreach (var listener in listeners.ToArray()) listener(arg0, arg1);
		}
	}
}
