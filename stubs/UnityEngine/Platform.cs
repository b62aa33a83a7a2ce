// Stand-in for the game engine's host facts and services: Application, Screen, SystemInfo,
// Camera, audio (state only, no sound), Debug, Social, CanvasGroup, attributes and enums.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {

	public static class Application {
		public static RuntimePlatform platform;
		public static bool isMobilePlatform;
		public static string persistentDataPath;
		public static SystemLanguage systemLanguage;
		public static int targetFrameRate;
		/// <summary>The last address that OpenURL was asked to open, and whether Quit was called.</summary>
		public static string openedURL;
		public static bool quitRequested;

		static Application() => Reset();

		/// <summary>
		/// Nothing is opened here, unlike Unity, which hands the address to the system.
		/// </summary>
		public static void OpenURL(string url) => openedURL = url;

		/// <summary>
		/// The program does not exit here, unlike in a Unity player build.
		/// </summary>
		public static void Quit() => quitRequested = true;

		internal static void Reset() {
			platform = RuntimePlatform.WindowsPlayer;
			isMobilePlatform = false;
			persistentDataPath = Path.Combine(Path.GetTempPath(), "game-data");
			systemLanguage = SystemLanguage.English;
			targetFrameRate = -1;
			openedURL = null;
			quitRequested = false;
			Screen.width = 1280;
			Screen.height = 720;
			Screen.fullScreen = false;
			Screen.currentResolution = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
			SystemInfo.deviceModel = "PC";
		}
	}

	public static class Screen {
		public static int width, height;
		public static bool fullScreen;
		public static Resolution currentResolution;

		public static void SetResolution(int width, int height, bool fullscreen) {
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public struct Resolution {
		public int width, height, refreshRate;
	}

	public static class SystemInfo {
		public static string deviceModel;
	}

	public class Camera : Behaviour {
		public float orthographicSize = 5;
		public float aspect => (float)Screen.width / Screen.height;

		/// <summary>
		/// This returns whatever Camera FindObjectOfType gives, with no tag check, whereas Unity's
		/// main is the first enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main => Object.FindObjectOfType<Camera>();

		/// <summary>Orthographic projection: pixels from the bottom left, z the depth in front.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position) {
			var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			var pixelsPerUnit = Screen.height / (2 * orthographicSize);
			return new Vector3(Screen.width / 2f + local.x * pixelsPerUnit, Screen.height / 2f + local.y * pixelsPerUnit, local.z);
		}
	}

	public class AudioClip : Object {
		public AudioClip(string name) { this.name = name; }
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1;
		public bool loop;
		public bool isPlaying { get; private set; }
		/// <summary>Every clip that PlayOneShot was asked to play, in order.</summary>
		public readonly List<AudioClip> oneShots = new List<AudioClip>();
		/// <summary>The volume that each of oneShots was asked to play at, in the same order.</summary>
		public readonly List<float> oneShotVolumes = new List<float>();

		/// <summary>
		/// isPlaying stays true until Stop, even for a clip that does not loop, whereas in Unity it
		/// turns false when such a clip ends.
		/// </summary>
		public void Play() => isPlaying = clip != null;

		public void Stop() => isPlaying = false;

		public void PlayOneShot(AudioClip clip, float volumeScale = 1) {
			oneShots.Add(clip);
			oneShotVolumes.Add(volumeScale);
		}
	}

	public class CanvasGroup : Behaviour {
		public float alpha = 1;
		public bool interactable = true;
	}

	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("warning: " + message);
		public static void LogError(object message) => Console.WriteLine("error: " + message);
	}

	public interface ISocialPlatform {
		void ShowAchievementsUI();
	}

	/// <summary>No sign-in service here: the platform only logs the request.</summary>
	public static class Social {
		class LocalPlatform : ISocialPlatform {
			public void ShowAchievementsUI() => Debug.Log("achievements UI requested");
		}

		public static ISocialPlatform Active = new LocalPlatform();
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute {
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute {}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute {}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class Header : Attribute {
		public Header(string header) {}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class TextArea : Attribute {
		public TextArea(int minLines, int maxLines) {}
	}

	public enum RuntimePlatform { WindowsPlayer = 2, IPhonePlayer = 8, Android = 11 }

	public enum SystemLanguage {
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
		Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
		Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
		Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
		ChineseTraditional, Unknown
	}
}
