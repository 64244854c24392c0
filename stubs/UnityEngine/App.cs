// Stand-in for the Unity engine: application, logging, screen, device and input services.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
	public enum RuntimePlatform { Android = 11 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		internal static LogCallback logCallback;

		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }
		public static void LoadLevel(int index) { Host.levelQueue.Add(new KeyValuePair<object, bool>(index, false)); }
		public static void LoadLevel(string name) { Host.levelQueue.Add(new KeyValuePair<object, bool>(name, false)); }
		public static void LoadLevelAdditive(string name) { Host.levelQueue.Add(new KeyValuePair<object, bool>(name, true)); }
		public static int levelCount { get { return Host.SceneCount; } }
		public static void Quit() { Host.QuitRequested = true; }
		/// <summary>
		/// Only logs; Unity opens the address in the browser.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// Always Android, whatever the host runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static int targetFrameRate { get; set; }
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(Host.PersistentDataPath);
				return Host.PersistentDataPath;
			}
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Write(LogType.Log, message, null); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
		public static void LogError(object message) { Write(LogType.Error, message, Environment.StackTrace); }
		public static void DebugBreak() { }

		static void Write(LogType type, object message, string stack)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine("[" + type + "] " + text);
			if (Application.logCallback != null)
				Application.logCallback(text, stack ?? "", type);
			if (Host.Log != null)
				Host.Log(text, stack ?? "", type);
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed sizes; Unity reports the real screen's.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static int sleepTimeout { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				// A random id kept in a file, where Unity derives it from the device.
				string file = Path.Combine(Application.persistentDataPath, "device_id");
				if (!File.Exists(file))
					File.WriteAllText(file, Guid.NewGuid().ToString("N"));
				return File.ReadAllText(file).Trim();
			}
		}
	}

	public enum KeyCode { A = 97, L = 108 }

	public static class Input
	{
		// no pointer or keys here: nothing is pressed or moved
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static float GetAxis(string axisName) { return 0f; }
	}

	public static class Caching
	{
		/// <summary>
		/// Clears nothing; Unity's deletes cached downloads.
		/// </summary>
		public static bool CleanCache() { return true; }
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; }
	}
}
