// Stands in for the game engine's runtime services: time, log, application, screen, player prefs, resources,
// attributes, the mobile-player API (nothing reaches Java in the editor) and the GUI members the SDK's shim calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public partial class Time
	{
		internal static double now, real;
		internal static float delta, scale = 1;

		public static float time => (float)now;
		public static float deltaTime => delta;
		public static float realtimeSinceStartup => (float)real;
		public static float timeScale { get => scale; set => scale = value; }
	}

	public static class Debug
	{
		public static void Log(object message) => Host.Write(message == null ? "Null" : message.ToString());
		public static void Log(object message, Object context) => Log(message);
		/// <summary>
		/// Warnings and errors go out exactly as Log does, with no level mark, unlike Unity, which
		/// shows them as warnings and errors in its console.
		/// </summary>
		public static void LogWarning(object message) => Log(message);
		public static void LogError(object message) => Log(message);
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WP8Player = 21,
	}

	public static class Application
	{
		/// <summary>
		/// Fixed values: the stub always reports the Windows editor in play mode, whatever it runs
		/// on, unlike Unity, which reports the real state and platform.
		/// </summary>
		public static bool isEditor => true;
		public static bool isPlaying => true;
		public static RuntimePlatform platform => RuntimePlatform.WindowsEditor;

		public static void OpenURL(string url)
		{
			// The link is recorded and printed but never opened, unlike Unity, which hands it to
			// the system.
			Host.OpenedUrls.Add(url);
			Host.Write("OpenURL: " + url);
		}

		public static void Quit() => Host.QuitRequested = true;
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed 1280 by 720 and dpi 0, unlike Unity, which reports the actual display.
		/// </summary>
		public static int width => 1280;
		public static int height => 720;
		public static float dpi => 0;
	}

	/// <summary>Kept in memory; read from the file (env DORDETEC_PREFS, default playerprefs.txt) at first use, written by Save.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;

		static string FilePath => Environment.GetEnvironmentVariable("DORDETEC_PREFS") is { Length: > 0 } p ? p : "playerprefs.txt";

		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs != null)
					return prefs;
				prefs = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (var e in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)))
						prefs[e.Key] = e.Value.ValueKind == JsonValueKind.Number ? e.Value.GetInt32() : e.Value.GetString();
				return prefs;
			}
		}

		internal static void Reset() => prefs = new Dictionary<string, object>();
		public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs, new JsonSerializerOptions { WriteIndented = true }));
		public static bool HasKey(string key) => Prefs.ContainsKey(key);
		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
		public static void SetInt(string key, int value) => Prefs[key] = value;
		public static void SetString(string key, string value) => Prefs[key] = value;
	}

	public static class Resources
	{
		/// <summary>What the host registered under the path (a component of a registered GameObject too).</summary>
		public static T Load<T>(string path) where T : Object
		{
			Host.resources.TryGetValue(path, out var o);
			return o as T ?? (o as GameObject)?.GetComponent<T>();
		}
	}

	public sealed class Handheld
	{
		public static void Vibrate() => Host.Vibrations++;
	}

	/// <summary>The Android player's Java bridge; plain, since nothing reaches it while isEditor is true.</summary>
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }
		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) => default;
		public T CallStatic<T>(string methodName, params object[] args) => default;
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1,
	}

	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	public sealed class ContextMenu : Attribute
	{
		public ContextMenu(string itemName) { }
	}

	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type type;
		public RequireComponent(Type requiredComponent) => type = requiredComponent;
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	public abstract class PropertyAttribute : Attribute { }

	public sealed class MultilineAttribute : PropertyAttribute { }

	public sealed class RangeAttribute : PropertyAttribute
	{
		public RangeAttribute(float min, float max) { }
	}

	public partial class GUI
	{
		static GUISkin skin_, defaultSkin;

		public static int depth { get; set; }
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		/// <summary>Never null: the default skin when none is set.</summary>
		public static GUISkin skin { get => skin_ ? skin_ : defaultSkin ? defaultSkin : defaultSkin = new GUISkin(); set => skin_ = value; }

		internal static void ResetCore()
		{
			depth = 0;
			matrix = Matrix4x4.identity;
			skin_ = null;
		}
	}

	public sealed partial class GUISkin : ScriptableObject { }

	/// <summary>An area is a group, as in the engine.</summary>
	public static class GUILayout
	{
		public static void BeginArea(Rect screenRect) => GUI.BeginGroup(screenRect);
		public static void EndArea() => GUI.EndGroup();
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : System.Attribute
	{
		public FormerlySerializedAsAttribute(string oldName) { }
	}
}
