// Stands in for the game engine's player loop: the host's side of the stand-in (run frames, reset, resources, log).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public static partial class Host
	{
		public const float FrameLength = 1f / 30f;

		internal static readonly List<GameObject> objects = new List<GameObject>();
		/// <summary>Every component of the scene, in creation order.</summary>
		internal static readonly List<Component> components = new List<Component>();
		internal static readonly List<(MonoBehaviour target, string method, double due)> invokes = new List<(MonoBehaviour, string, double)>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<(Object obj, double due)> destroys = new List<(Object, double)>();
		internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		internal static long frame;

		public static List<string> Log { get; } = new List<string>();
		public static event Action<string> Logged;
		public static List<string> OpenedUrls { get; } = new List<string>();
		public static bool QuitRequested { get; internal set; }
		public static int Vibrations { get; internal set; }

		static partial void BeginFrameInput();
		static partial void StepTriggers();
		static partial void RunGuiPasses();
		static partial void EndFrameInput();
		static partial void ResetSystems();

		/// <summary>
		/// One frame. Messages the frame sends (Start, Update, Invoke, coroutines, OnGUI, destroys) are caught and
		/// logged as the engine does; those from a direct call (SendMessage, SetActive, AddComponent) reach the caller.
		/// </summary>
		public static void RunFrame(float dt = FrameLength)
		{
			Time.delta = dt * Time.scale;
			Time.now += Time.delta;
			Time.real += dt;
			frame++;
			BeginFrameInput();
			for (int i = 0; i < components.Count; i++)
				if (components[i] is MonoBehaviour b && b.live && !b.started)
				{
					b.started = true;
					Safe(() => Call(b, "Start", null));
				}
			Send("Update", true);
			foreach (var i in invokes.Where(i => i.due <= Time.now).OrderBy(i => i.due).ToList())
				if (invokes.Remove(i))
					Safe(() => Call(i.target, i.method, null));
			foreach (var c in coroutines.ToArray())
				if (!c.done && frame >= c.frame && Time.now >= c.until && (c.waitFor == null || c.waitFor.done))
					Safe(() => Step(c));
			coroutines.RemoveAll(c => c.done);
			Send("LateUpdate", true);
			StepTriggers();
			RunGuiPasses();
			for (var due = Due(); due.Count > 0; due = Due())
				foreach (var d in due)
					Safe(() => DestroyNow(d.obj));
			EndFrameInput();
		}

		static List<(Object obj, double due)> Due()
		{
			var due = destroys.Where(d => d.due <= Time.now).ToList();
			destroys.RemoveAll(d => d.due <= Time.now);
			return due;
		}

		/// <summary>The player quitting: OnApplicationQuit, then OnDisable, to every behaviour, and PlayerPrefs written.</summary>
		public static void Quit()
		{
			Send("OnApplicationQuit", false);
			Send("OnDisable", false);
			PlayerPrefs.Save();
		}

		/// <summary>Frames of FrameLength until the seconds have passed.</summary>
		public static void Run(float seconds)
		{
			for (int n = (int)Math.Ceiling(seconds / FrameLength - 1e-3); n > 0; n--)
				RunFrame();
		}

		/// <summary>Calls the parameterless method of that name on every enabled MonoBehaviour of an active GameObject.</summary>
		internal static void SendToBehaviours(string message) => Send(message, false);

		static void Send(string message, bool startedOnly)
		{
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour b && b.live && (b.started || !startedOnly))
					Safe(() => Call(b, message, null));
		}

		/// <summary>Clears the scene at once (no messages), PlayerPrefs in memory, log, time; keeps registered resources.</summary>
		public static void Reset()
		{
			foreach (var g in objects)
			{
				g.destroyed = true;
				g.components.ForEach(c => c.destroyed = true);
			}
			objects.Clear();
			components.Clear();
			invokes.Clear();
			coroutines.Clear();
			destroys.Clear();
			Log.Clear();
			OpenedUrls.Clear();
			QuitRequested = false;
			Vibrations = 0;
			Time.now = Time.real = Time.delta = 0;
			Time.scale = 1;
			frame = 0;
			PlayerPrefs.Reset();
			Random.Reset();
			GUI.ResetCore();
			ResetSystems();
		}

		/// <summary>Resources.Load returns it. A GameObject (or a component's) leaves the scene, as an asset.</summary>
		public static void RegisterResource(string path, Object asset)
		{
			resources[path] = asset;
			var t = (asset as GameObject)?.transform ?? (asset as Component)?.transform;
			while (t?.parent is not null)
				t = t.parent;
			if (t is null)
				return;
			Shelve(t.gameObject);
			t.gameObject.Refresh();
		}

		static void Shelve(GameObject g)
		{
			g.asset = true;
			objects.Remove(g);
			components.RemoveAll(c => ReferenceEquals(c.gameObject, g));
			foreach (var t in g.transform.children)
				Shelve(t.gameObject);
		}

		/// <summary>A blank asset of that type (the type's own parameterless constructor sets it up).</summary>
		public static T Placeholder<T>(string name) where T : Object
		{
			var o = (T)Activator.CreateInstance(typeof(T), true);
			o.name = name;
			return o;
		}

		internal static void Write(string line)
		{
			Log.Add(line);
			Logged?.Invoke(line);
		}

		static void Safe(Action a)
		{
			try
			{
				a();
			}
			catch (Exception e)
			{
				Write(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
			}
		}

		/// <summary>The game's method of that name with at most one parameter, at any access level, through base classes.</summary>
		internal static MethodInfo Method(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out var m))
				return m;
			for (var t = type; m == null && t != null && t.Assembly != typeof(Host).Assembly; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			return methods[(type, name)] = m;
		}

		/// <summary>Calls the message on the component if it has it (a returned IEnumerator runs as a coroutine).</summary>
		internal static bool Call(Component target, string name, object arg)
		{
			var m = Method(target.GetType(), name);
			if (m == null)
				return false;
			object r = null;
			try
			{
				r = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
			if (r is IEnumerator routine && target is MonoBehaviour b)
				b.StartCoroutine(routine);
			return true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (routine == null || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started on " + owner.name + ": " + (routine == null ? "no such method " + name : "the game object is inactive"));
				return null;
			}
			var c = new Coroutine { owner = owner, routine = routine, name = name };
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string name)
		{
			foreach (var c in coroutines)
				if (ReferenceEquals(c.owner, owner) && (name == null || c.name == name))
					c.done = true;
		}

		/// <summary>Runs the coroutine to its next yield: null waits a frame, WaitForSeconds scaled time, a Coroutine its end.</summary>
		static void Step(Coroutine c)
		{
			c.done = true;
			if (!c.routine.MoveNext())
				return;
			c.done = false;
			c.frame = frame + 1;
			c.until = 0;
			c.waitFor = null;
			switch (c.routine.Current)
			{
				case WaitForSeconds w:
					c.until = Time.now + w.seconds;
					break;
				case Coroutine other:
					c.waitFor = other;
					break;
				case IEnumerator nested:
					c.waitFor = StartCoroutine(c.owner, nested, null);
					break;
			}
		}

		/// <summary>OnDisable and OnDestroy, then the object is gone (a GameObject with its components and children).</summary>
		internal static void DestroyNow(Object o)
		{
			if (o.destroyed || o is Transform)
				return;
			if (o is GameObject g)
			{
				foreach (var c in g.components.ToArray())
					if (!(c is Transform))
						DestroyNow(c);
				foreach (var t in g.transform.children.ToArray())
					DestroyNow(t.gameObject);
				g.transform.parent?.children.Remove(g.transform);
				objects.Remove(g);
				components.Remove(g.transform);
				g.transform.destroyed = true;
			}
			else if (o is Component c)
			{
				if (c is MonoBehaviour b)
				{
					if (b.live)
					{
						b.live = false;
						Safe(() => Call(b, "OnDisable", null));
					}
					if (b.awoken)
						Safe(() => Call(b, "OnDestroy", null));
					invokes.RemoveAll(i => ReferenceEquals(i.target, b));
					StopCoroutines(b, null);
				}
				c.gameObject.components.Remove(c);
				components.Remove(c);
			}
			o.destroyed = true;
		}
	}
}
