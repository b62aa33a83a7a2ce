// Stand-in for the game engine's input and GUI events. The host sets keys, buttons, axes and
// mouse buttons for the next frame; a key change also queues its key event for OnGUI.
using System.Collections.Generic;

namespace UnityEngine {

	public static class Input {
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
		static readonly HashSet<string> buttons = new HashSet<string>(), buttonsDown = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly bool[] mouseButtons = new bool[3];
		public static int touchCount;

		public static bool GetKey(KeyCode key) => keys.Contains(key);
		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
		public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
		public static bool GetButton(string name) => buttons.Contains(name);
		public static bool GetButtonDown(string name) => buttonsDown.Contains(name);
		/// <summary>
		/// An axis that was never set reads 0 in this stub, whereas Unity throws for a name that is
		/// missing from its input settings.
		/// </summary>
		public static float GetAxis(string name) => axes.TryGetValue(name, out var value) ? value : 0;
		public static bool GetMouseButton(int button) => mouseButtons[button];

		public static void SetKey(KeyCode key, bool down) {
			if (down ? !keys.Add(key) : !keys.Remove(key)) return;
			(down ? keysDown : keysUp).Add(key);
			Host.events.Add(new Event { type = down ? EventType.KeyDown : EventType.KeyUp, keyCode = key });
		}

		public static void SetButton(string name, bool down) {
			if (down && buttons.Add(name)) buttonsDown.Add(name);
			if (!down) buttons.Remove(name);
		}

		public static void SetAxis(string name, float value) => axes[name] = value;

		public static void SetMouseButton(int button, bool down) => mouseButtons[button] = down;

		internal static void EndFrame() {
			keysDown.Clear();
			keysUp.Clear();
			buttonsDown.Clear();
		}

		internal static void Reset() {
			EndFrame();
			keys.Clear();
			buttons.Clear();
			axes.Clear();
			System.Array.Clear(mouseButtons);
			touchCount = 0;
		}
	}

	public class Event {
		public static Event current;
		public EventType type;
		public KeyCode keyCode;
	}

	public enum EventType { KeyDown = 4, KeyUp = 5 }

	public enum KeyCode { Return = 13, Space = 32, JoystickButton0 = 330, JoystickButton2 = 332, JoystickButton3 = 333 }
}
