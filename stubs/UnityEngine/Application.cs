// Stand-in for Unity's Application, PlayerPrefs, JsonUtility, Input, Screen, Debug and SceneManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		private static string dataPath;

		/// <summary>
		/// Fixed here, unlike Unity, where identifier gives the installed app's bundle identifier.
		/// </summary>
		public static string identifier => "com.example.marblemaze";
		public static string version => "1.0";
		public static int targetFrameRate { get; set; } = -1;
		public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

		/// <summary>The folder of PlayerPrefs; the host or a test may point it elsewhere.</summary>
		public static string persistentDataPath
		{
			get => dataPath ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), identifier);
			// Unity's persistentDataPath is read-only; this setter also drops the loaded
			// PlayerPrefs, so the next read loads from the new folder.
			set
			{
				dataPath = value;
				PlayerPrefs.Unload();
			}
		}

		// The ad stand-in is local, so the network always counts as reachable.
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

		// A check is available and this build is not genuine; nothing changes either.
		public static bool genuineCheckAvailable => true;
		public static bool genuine => false;

		/// <summary>
		/// Only prints the address, unlike Unity, which opens it in the browser.
		/// </summary>
		public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);

		/// <summary>
		/// Unity ends the player here; this only saves the prefs and raises Engine.QuitRequested.
		/// </summary>
		public static void Quit()
		{
			PlayerPrefs.Save();
			Engine.QuitRequested = true;
		}
	}

	public static class PlayerPrefs
	{
		private static Dictionary<string, JsonElement> values;

		private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

		private static Dictionary<string, JsonElement> Values
		{
			get
			{
				if (values == null)
				{
					values = File.Exists(FilePath)
						? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
						: new Dictionary<string, JsonElement>();
				}
				return values;
			}
		}

		internal static void Unload() => values = null;

		private static void Set(string key, object value) => Values[key] = JsonSerializer.SerializeToElement(value);

		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value);

		public static int GetInt(string key, int defaultValue = 0) =>
			Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? (int)e.GetDouble() : defaultValue;

		public static float GetFloat(string key, float defaultValue = 0f) =>
			Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;

		public static string GetString(string key) => GetString(key, string.Empty);

		public static string GetString(string key, string defaultValue) =>
			Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}
	}

	public static class JsonUtility
	{
		private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

		public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public TouchPhase phase { get; set; }
		public Vector2 position { get; set; }
	}

	public static class Input
	{
		private static readonly List<Touch> touches = new List<Touch>();

		public static bool multiTouchEnabled { get; set; } = true;
		public static int touchCount => touches.Count;
		public static Touch GetTouch(int index) => touches[index];

		/// <summary>The device tilt; the host's `tilt X Y` sets it.</summary>
		public static Vector3 acceleration { get; set; } = new Vector3(0, 0, -1);

		/// <summary>Sets the touches the next frames see (the host's taps).</summary>
		public static void SetTouches(params Touch[] current)
		{
			touches.Clear();
			touches.AddRange(current);
		}

		internal static void Reset()
		{
			touches.Clear();
			acceleration = new Vector3(0, 0, -1);
			multiTouchEnabled = true;
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1080 by 1920, unlike Unity, which gives the real screen size in pixels.
		/// </summary>
		public static int width => 1080;
		public static int height => 1920;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.Error.WriteLine(message);
		public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public int buildIndex { get; internal set; }
	}

	public static class SceneManager
	{
		private static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
		private static int pending = -1;
		private static AsyncOperation pendingOperation;

		/// <summary>The build index of the scene loaded last.</summary>
		public static int LoadedScene { get; private set; } = -1;

		/// <summary>Sent once a loaded scene's objects are awake, before their Start.</summary>
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		/// <summary>The host registers what each build index holds.</summary>
		public static void Register(int buildIndex, Action builder) => builders[buildIndex] = builder;

		public static void LoadScene(int sceneBuildIndex)
		{
			pending = sceneBuildIndex;
			pendingOperation = null;
		}

		/// <summary>Reports progress over a few frames and loads the scene at the end of the last.</summary>
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
		{
			pending = sceneBuildIndex;
			pendingOperation = new AsyncOperation();
			return pendingOperation;
		}

		internal static void Reset()
		{
			builders.Clear();
			pending = -1;
			pendingOperation = null;
			LoadedScene = -1;
			sceneLoaded = null;
		}

		internal static void EndOfFrame()
		{
			if (pending < 0)
				return;
			if (pendingOperation != null && pendingOperation.progress < 0.9f)
			{
				// Progress rises by 0.3 a frame up to 0.9 whatever the scene holds, unlike Unity,
				// where it follows the real load; like Unity, it stays at 0.9 while
				// allowSceneActivation is false.
				pendingOperation.progress = Math.Min(0.9f, pendingOperation.progress + 0.3f);
				return;
			}
			if (pendingOperation != null && !pendingOperation.allowSceneActivation)
				return;
			int index = pending;
			AsyncOperation op = pendingOperation;
			pending = -1;
			pendingOperation = null;
			LoadNow(index);
			if (op != null)
			{
				op.progress = 1f;
				op.isDone = true;
			}
		}

		/// <summary>Tears down the scene's objects, keeping those marked DontDestroyOnLoad, and builds the scene.</summary>
		public static void LoadNow(int buildIndex)
		{
			if (!builders.TryGetValue(buildIndex, out Action builder))
				throw new ArgumentException("No scene with build index " + buildIndex);
			LoadedScene = buildIndex;
			Engine.LoadScene(builder);
			sceneLoaded?.Invoke(new Scene { buildIndex = buildIndex }, LoadSceneMode.Single);
		}
	}
}
