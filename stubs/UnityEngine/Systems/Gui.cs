// Stands in for the engine's immediate-mode GUI (GUI, GUIStyle, GUIContent, GUIUtility, Event):
// nothing is drawn; every draw of a Repaint pass is recorded in Host.Drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		KeyDown = 4,
		Repaint = 7,
		Layout = 8,
		Used = 12,
	}

	public enum FocusType
	{
		Keyboard = 1,
		Passive = 2,
	}

	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight,
	}

	public class Event
	{
		/// <summary>
		/// The event of the running OnGUI pass; null outside OnGUI.
		/// </summary>
		public static Event current { get; set; }
		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }

		public void Use()
		{
			type = EventType.Used;
		}
	}

	[Serializable]
	public class GUIContent
	{
		public string text { get; set; } = "";
		public Texture image { get; set; }

		public GUIContent()
		{
		}

		public GUIContent(string text)
		{
			this.text = text;
		}
	}

	[Serializable]
	public class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; } = Color.black;
	}

	/// <summary>
	/// Text is measured plainly: each character is half the font size wide, a line 1.2 times it tall.
	/// </summary>
	[Serializable]
	public class GUIStyle
	{
		const int DefaultFontSize = 16;

		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		/// <summary>
		/// 0 means the font's default size.
		/// </summary>
		public int fontSize { get; set; }

		float Size { get { return fontSize > 0 ? fontSize : DefaultFontSize; } }
		public float lineHeight { get { return Size * 1.2f; } }

		public Vector2 CalcSize(GUIContent content)
		{
			var lines = (content.text ?? "").Split('\n');
			var width = 0f;
			foreach (var line in lines)
				width = Math.Max(width, line.Length * Size * 0.5f);
			var size = new Vector2(width, lines.Length * lineHeight);
			if (content.image != null)
				size = new Vector2(size.x + content.image.width, Math.Max(size.y, content.image.height));
			return size;
		}

		public float CalcHeight(GUIContent content, float width)
		{
			if (!wordWrap)
				return CalcSize(content).y;
			var perLine = Math.Max(1, (int)(width / (Size * 0.5f)));
			var lines = 0;
			foreach (var line in (content.text ?? "").Split('\n'))
				lines += Math.Max(1, (line.Length + perLine - 1) / perLine);
			return lines * lineHeight;
		}
	}

	public partial class GUI
	{
		static readonly Stack<Vector2> groups = new Stack<Vector2>();

		public static Color color { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;

		/// <summary>
		/// Sum of the open BeginGroup offsets, in GUI units.
		/// </summary>
		internal static Vector2 GroupOffset { get { return groups.Count > 0 ? groups.Peek() : Vector2.zero; } }

		public static void BeginGroup(Rect position)
		{
			groups.Push(GroupOffset + new Vector2(position.x, position.y));
		}

		public static void EndGroup()
		{
			groups.Pop();
		}

		public static void Box(Rect position, string text, GUIStyle style)
		{
			Box(position, new GUIContent(text), style);
		}

		public static void Box(Rect position, Texture image, GUIStyle style)
		{
			Box(position, new GUIContent { image = image }, style);
		}

		public static void Box(Rect position, GUIContent content, GUIStyle style)
		{
			Record(position, content.text, content.image != null ? content.image : style.normal.background, color.a);
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			Label(position, new GUIContent(text), style);
		}

		public static void Label(Rect position, GUIContent content, GUIStyle style)
		{
			Box(position, content, style);
		}

		public static void DrawTexture(Rect position, Texture image)
		{
			Record(position, null, image, color.a);
		}

		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
		{
			Record(position, null, image, color.a);
		}

		/// <summary>
		/// Records a draw of a Repaint pass, with its rect mapped to screen pixels (the bounds of its
		/// corners through the open groups and GUI.matrix).
		/// </summary>
		internal static void Record(Rect position, string text, Texture image, float alpha)
		{
			if (Event.current == null || Event.current.type != EventType.Repaint || (string.IsNullOrEmpty(text) && image == null))
				return;
			float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
			for (var i = 0; i < 4; i++)
			{
				var corner = GroupOffset + new Vector2(i % 2 == 0 ? position.xMin : position.xMax, i < 2 ? position.yMin : position.yMax);
				var p = matrix.MultiplyPoint3x4(corner);
				xMin = Math.Min(xMin, p.x);
				yMin = Math.Min(yMin, p.y);
				xMax = Math.Max(xMax, p.x);
				yMax = Math.Max(yMax, p.y);
			}
			Host.Drawn.Add(new Host.DrawCall { Rect = Rect.MinMaxRect(xMin, yMin, xMax, yMax), Text = string.IsNullOrEmpty(text) ? null : text, Texture = image != null ? image.name : null, Alpha = alpha });
		}

		internal static void ResetPass()
		{
			matrix = Matrix4x4.identity;
			color = Color.white;
			enabled = true;
			depth = 0;
			skin = null;
			groups.Clear();
			GUIUtility.lastControlID = 0;
		}
	}

	public partial class GUIUtility
	{
		internal static int lastControlID;

		public static int hotControl { get; set; }

		/// <summary>
		/// Numbered in call order within the pass, from 1.
		/// </summary>
		public static int GetControlID(FocusType focus, Rect position)
		{
			return ++lastControlID;
		}

		/// <summary>
		/// Screen point (origin top-left) to GUI point: through the inverse of GUI.matrix, less the open groups.
		/// </summary>
		public static Vector2 ScreenToGUIPoint(Vector2 screenPoint)
		{
			return (Vector2)GUI.matrix.inverse.MultiplyPoint3x4(screenPoint) - GUI.GroupOffset;
		}

		/// <summary>
		/// As the engine does, the scale applies after the current GUI.matrix, so the pivot (plus the
		/// open groups) is a screen point.
		/// </summary>
		public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
		{
			var p = pivotPoint + GUI.GroupOffset;
			GUI.matrix = Matrix4x4.TRS(p, Quaternion.identity, new Vector3(scale.x, scale.y, 1))
				* Matrix4x4.TRS(new Vector3(-p.x, -p.y, 0), Quaternion.identity, Vector3.one) * GUI.matrix;
		}
	}

	public static partial class Host
	{
		public class DrawCall
		{
			public Rect Rect;
			public string Text;
			public string Texture;
			public float Alpha;
		}

		/// <summary>
		/// What the last Repaint pass drew.
		/// </summary>
		public static List<DrawCall> Drawn { get; } = new List<DrawCall>();

		/// <summary>
		/// Layout, then this frame's input events each as its own pass, then Repaint.
		/// </summary>
		static partial void RunGuiPasses()
		{
			Camera.current = Camera.main;
			GuiPass(new Event { type = EventType.Layout });
			foreach (var e in guiEvents)
				GuiPass(e);
			Drawn.Clear();
			GuiPass(new Event { type = EventType.Repaint });
			Event.current = null;
			Camera.current = null;
		}

		static void GuiPass(Event e)
		{
			GUI.ResetPass();
			Event.current = e;
			SendToBehaviours("OnGUI");
		}
	}
}
