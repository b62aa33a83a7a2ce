/*
 * Holds the player's settings in one Data object: Awake loads it from the "config" file in the
 * persistent data path, and the properties change it in memory until Save writes it back.
 */
using UnityEngine;

public class Config : MonoBehaviour {

	public class Data {
		public bool allowPortrait;
		public float musicVolume = 1;
		public float soundsVolume = 1;
		public int windowWidth;
		public int windowHeight;
		public bool shouldLogIn;
	}

	FilePersistence<Data> persistence;
	Data data;

	public bool AllowPortrait { get { return data.allowPortrait; } set { data.allowPortrait = value; } }
	public float MusicVolume { get { return data.musicVolume; } set { data.musicVolume = value; } }
	public float SoundsVolume { get { return data.soundsVolume; } set { data.soundsVolume = value; } }
	public int WindowWidth { get { return data.windowWidth; } set { data.windowWidth = value; } }
	public int WindowHeight { get { return data.windowHeight; } set { data.windowHeight = value; } }
	public bool ShouldLogIn { get { return data.shouldLogIn; } set { data.shouldLogIn = value; } }

	void Awake() {
		persistence = new FilePersistence<Data>(Application.persistentDataPath, "config");
		// A missing or empty file loads as null, so the defaults apply; the properties need Awake
		// to have run first.
		data = persistence.Load() ?? new Data();
	}

	public void Save() {
		persistence.Save(data);
	}

}
