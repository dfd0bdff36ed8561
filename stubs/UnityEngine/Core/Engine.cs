// Stand-in for the Unity engine's Time, Debug, Application, Resources, PlayerPrefs, yield instructions and attributes.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class Time
	{
		internal static float levelLoadTime;

		// The frame runner advances time by 1/60 s a frame.
		public static float deltaTime { get { return unscaledDeltaTime * timeScale; } }
		public static float unscaledDeltaTime { get; internal set; } = 1f / 60f;
		/// <summary>
		/// smoothDeltaTime is deltaTime unchanged here, where Unity gives a smoothed average of
		/// recent frame times.
		/// </summary>
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		public static int frameCount { get; internal set; }
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Player.Log("", message);
		}

		public static void LogWarning(object message)
		{
			Player.Log("Warning: ", message);
		}

		public static void LogError(object message)
		{
			Player.Log("Error: ", message);
		}

		public static void LogException(Exception exception)
		{
			Player.Log("Exception: ", exception);
		}
	}

	public static class Application
	{
		static string dataPath;

		/// <summary>
		/// The platform is fixed at LinuxEditor, and productName below at one name, where Unity
		/// reports the running player and the project's settings.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxEditor; } }
		/// <summary>
		/// Always true here, where Unity gives false in the editor outside play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static string productName { get { return "Thapster"; } }
		public static int targetFrameRate { get; set; } = -1;
		// The host is never opened from a URL.
		public static string absoluteURL { get { return ""; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		[Obsolete("Use SceneManager.GetActiveScene().name")]
		public static string loadedLevelName { get { return SceneManager.GetActiveScene().name; } }

		// GAME_DATA_PATH points the saved data elsewhere (tests do).
		public static string persistentDataPath
		{
			get
			{
				if (dataPath == null)
				{
					dataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
					if (string.IsNullOrEmpty(dataPath))
						dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), productName);
					Directory.CreateDirectory(dataPath);
				}
				return dataPath;
			}
		}

		public static string temporaryCachePath
		{
			get
			{
				string path = Path.Combine(persistentDataPath, "Temp");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>
		/// Only logs the address, where Unity opens it in the system's browser.
		/// </summary>
		public static void OpenURL(string url)
		{
			Player.Log("OpenURL: ", url);
		}

		public static void Quit()
		{
			Player.Quit();
		}

		/// <summary>
		/// Writes no file here, unlike Unity, which saves a PNG screenshot.
		/// </summary>
		[Obsolete("Application.CaptureScreenshot is obsolete. Use ScreenCapture.CaptureScreenshot instead.")]
		public static void CaptureScreenshot(string filename)
		{
		}
	}

	public static class Resources
	{
		// No Resources folder ships: a typed load gets a blank placeholder, an untyped one nothing.
		public static Object Load(string path)
		{
			return null;
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Placeholders.Create(typeof(T), path, null);
		}

		/// <summary>
		/// Does nothing here, where Unity unloads the asset from memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation { isDone = true };
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
				{
					values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : null;
					values = values ?? new Dictionary<string, object>();
				}
				return values;
			}
		}

		internal static void Reload()
		{
			values = null;
		}

		static void Set(string key, object value)
		{
			Values[key] = value;
			// Every set rewrites the whole JSON file at once, where Unity keeps changes in memory
			// until Save or quitting.
			Save();
		}

		public static void SetInt(string key, int value)
		{
			Set(key, (long)value);
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, (double)value);
		}

		public static void SetString(string key, string value)
		{
			Set(key, value);
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is long ? (int)(long)v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is double ? (float)(double)v : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			object v;
			return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key))
				Save();
		}

		public static void Save()
		{
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : System.Collections.IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public void Reset()
		{
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	// A script's place in the frame: lower orders get Update (and the other per-frame messages) first.
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DefaultExecutionOrder : Attribute
	{
		public DefaultExecutionOrder(int order)
		{
			this.order = order;
		}

		public int order { get; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class MultilineAttribute : Attribute
	{
		public MultilineAttribute()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}
}
