// Stands in for the engine's input (Input, Touch, KeyCode) and the host's side of it: the host queues presses
// and releases at screen pixels (origin top-left), and each takes effect at the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Return = 13,
		Escape = 27,
		KeypadEnter = 271,
		RightArrow = 275,
		LeftArrow = 276,
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled,
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>
	/// Mouse button 0 only. Down and up flags last the one frame; a touch is Began on its first frame,
	/// Stationary while held, Ended on its release frame and gone after.
	/// </summary>
	public static class Input
	{
		internal static Vector3 mouse;
		internal static bool mouseHeld, mouseDown, mouseUp;
		internal static readonly List<Touch> touchList = new List<Touch>();
		internal static readonly HashSet<string> buttonsHeld = new HashSet<string>(), buttonsDown = new HashSet<string>();
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		/// <summary>
		/// Pixels, origin bottom-left.
		/// </summary>
		public static Vector3 mousePosition => mouse;
		public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
		public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
		public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
		public static int touchCount => touchList.Count;
		public static Touch[] touches => touchList.ToArray();
		public static Touch GetTouch(int index) => touchList[index];
		public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
		public static bool GetButtonDown(string buttonName) => buttonsDown.Contains(buttonName);
		public static float GetAxisRaw(string axisName) => buttonsHeld.Contains(axisName) ? 1 : 0;
	}

	public static partial class Host
	{
		static readonly List<Action> queuedInput = new List<Action>();
		/// <summary>
		/// This frame's MouseDown, MouseUp and KeyDown events, each given its own OnGUI pass.
		/// </summary>
		static readonly List<Event> guiEvents = new List<Event>();

		/// <summary>
		/// A screen pixel (origin top-left, as drawn) as the device gives it: origin bottom-left, so the
		/// game's own flip (height - y - 1) gives the pixel back.
		/// </summary>
		static Vector2 Device(float x, float y) => new Vector2(x, Screen.height - y - 1);

		public static void MouseDown(float x, float y) => QueueMouse(x, y, true);
		public static void MouseUp(float x, float y) => QueueMouse(x, y, false);

		/// <summary>
		/// Moves the mouse without a press or release: a drag while the button is held.
		/// </summary>
		public static void MouseMove(float x, float y) => queuedInput.Add(() => Input.mouse = Device(x, y));

		static void QueueMouse(float x, float y, bool down) => queuedInput.Add(() =>
		{
			Input.mouse = Device(x, y);
			Input.mouseHeld = down;
			if (down)
				Input.mouseDown = true;
			else
				Input.mouseUp = true;
			guiEvents.Add(new Event { type = down ? EventType.MouseDown : EventType.MouseUp });
		});

		public static void TouchDown(int fingerId, float x, float y) => queuedInput.Add(() =>
			Input.touchList.Add(new Touch { fingerId = fingerId, position = Device(x, y), phase = TouchPhase.Began }));

		public static void TouchUp(int fingerId, float x, float y) => queuedInput.Add(() =>
		{
			var i = Input.touchList.FindIndex(t => t.fingerId == fingerId);
			if (i >= 0)
				Input.touchList[i] = new Touch { fingerId = fingerId, position = Device(x, y), phase = TouchPhase.Ended };
		});

		public static void ButtonDown(string name) => queuedInput.Add(() =>
		{
			Input.buttonsHeld.Add(name);
			Input.buttonsDown.Add(name);
		});

		public static void ButtonUp(string name) => queuedInput.Add(() => Input.buttonsHeld.Remove(name));

		public static void KeyDown(KeyCode key) => queuedInput.Add(() =>
		{
			Input.keysDown.Add(key);
			guiEvents.Add(new Event { type = EventType.KeyDown, keyCode = key });
		});

		/// <summary>
		/// Press on one frame, release on the next (runs the two frames).
		/// </summary>
		public static void Click(float x, float y)
		{
			MouseDown(x, y);
			RunFrame();
			MouseUp(x, y);
			RunFrame();
		}

		static partial void BeginFrameInput()
		{
			foreach (var a in queuedInput)
				a();
			queuedInput.Clear();
		}

		static partial void EndFrameInput()
		{
			Input.mouseDown = Input.mouseUp = false;
			Input.buttonsDown.Clear();
			Input.keysDown.Clear();
			guiEvents.Clear();
			Input.touchList.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
			for (var i = 0; i < Input.touchList.Count; i++)
			{
				var t = Input.touchList[i];
				t.phase = TouchPhase.Stationary;
				Input.touchList[i] = t;
			}
		}

		static partial void ResetSystems()
		{
			queuedInput.Clear();
			EndFrameInput();
			Input.touchList.Clear();
			Input.buttonsHeld.Clear();
			Input.mouse = Vector3.zero;
			Input.mouseHeld = false;
			Drawn.Clear();
			GUI.ResetPass();
			GUIUtility.hotControl = 0;
			Event.current = null;
			Camera.current = null;
			QualitySettings.Reset();
			Shader.Reset();
			AudioListener.volume = 1;
			touching.Clear();
		}
	}
}
