/*
 * Handles three fixed save slots. Preview reads a slot's progress file without loading it. Open
 * loads the slot into the scene's Progress, records it in its own file as the last opened slot,
 * and invokes onChange. That record is read only in Awake, so Awake must run before Open or
 * OpenDefault.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Three save slots, profile_1 to profile_3; opening one loads it into Progress.
/// </summary>
public class Profiles : MonoBehaviour {

	public class Profile {
		public bool fresh;
		public string description;
	}

	public class State {
		public string lastOpened;
	}

	static readonly string[] slots = { "profile_1", "profile_2", "profile_3" };

	public UnityEvent onChange;

	FilePersistence<State> persistence;
	State state;

	public bool Loaded => state != null;

	/// <summary>
	/// Slots holding saved progress with at least one completed level.
	/// </summary>
	public int Count {
		get {
			var count = 0;
			foreach (var slot in slots) {
				var profile = Preview(slot);
				// A slot whose file load gives null is skipped, and so is one with no completed
				// levels.
				if (profile != null && !profile.fresh) {
					count++;
				}
			}
			return count;
		}
	}

	void Awake() {
		persistence = new FilePersistence<State>(Application.persistentDataPath, "profiles");
		state = persistence.Load() ?? new State();
	}

	public Profile Preview(string name) {
		var data = new FilePersistence<Progress.Data>(Application.persistentDataPath, name).Load();
		if (data == null) {
			return null;
		}
		var levels = data.levels.Count;
		// Three levels give "3 levels" and one gives "1 level"; none marks the profile fresh.
		return new Profile { fresh = levels == 0, description = levels == 1 ? "1 level" : levels + " levels" };
	}

	public void Open(string name) {
		FindObjectOfType<Progress>().Load(name);
		state.lastOpened = name;
		persistence.Save(state);
		onChange.Invoke();
	}

	public void OpenDefault() {
		Open(string.IsNullOrEmpty(state.lastOpened) ? slots[0] : state.lastOpened);
	}

}
