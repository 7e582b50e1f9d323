using System;
using UnityEngine;

namespace UIUtility
{
	// GUI-state scopes for `using`: each changes GUI state when made and puts back on Dispose what it
	// changed. The matrix scopes work in the current GUI coordinates, so they nest.

	/// <summary>
	/// Multiplies GUI.color's alpha. The default value changes nothing.
	/// </summary>
	public struct GUIAlpha : IDisposable
	{
		bool changed;
		Color old;

		public GUIAlpha(float alpha)
		{
			changed = true;
			old = GUI.color;
			var color = old;
			color.a *= alpha;
			GUI.color = color;
		}

		public void Dispose()
		{
			if (changed)
			{
				GUI.color = old;
				changed = false;
			}
		}
	}

	/// <summary>
	/// Sets GUI.color, keeping the alpha of the scopes around it (multiplied by the colour's own).
	/// </summary>
	public struct GUIColor : IDisposable
	{
		GUIAlpha alpha;

		public GUIColor(Color color)
		{
			alpha = new GUIAlpha(color.a);
			color.a = GUI.color.a;
			GUI.color = color;
		}

		public void Dispose()
		{
			alpha.Dispose();
		}
	}

	/// <summary>
	/// Multiplies GUI.matrix by a matrix, or by the mapping of the rect `from` onto `to`, so what is
	/// drawn in `from` appears in `to`. The default value changes nothing.
	/// </summary>
	public struct GUITransform : IDisposable
	{
		bool changed;
		Matrix4x4 old;

		public GUITransform(Matrix4x4 matrix)
		{
			changed = true;
			old = GUI.matrix;
			GUI.matrix = old * matrix;
		}

		public GUITransform(Rect from, Rect to)
			: this(Matrix4x4.TRS(new Vector3(to.x, to.y, 0), Quaternion.identity, new Vector3(to.width / from.width, to.height / from.height, 1))
				* Matrix4x4.TRS(new Vector3(-from.x, -from.y, 0), Quaternion.identity, Vector3.one))
		{
		}

		internal static GUITransform AroundPivot(Vector2 pivot, Quaternion rotation, Vector3 scale)
		{
			return new GUITransform(Matrix4x4.TRS(pivot, rotation, scale)
				* Matrix4x4.TRS(new Vector3(-pivot.x, -pivot.y, 0), Quaternion.identity, Vector3.one));
		}

		public void Dispose()
		{
			if (changed)
			{
				GUI.matrix = old;
				changed = false;
			}
		}
	}

	/// <summary>
	/// Rotates clockwise by angle degrees around a GUI point.
	/// </summary>
	public struct GUIRotate : IDisposable
	{
		GUITransform transform;

		public GUIRotate(Vector2 pivot, float angle)
		{
			transform = GUITransform.AroundPivot(pivot, Quaternion.AngleAxis(angle, Vector3.forward), Vector3.one);
		}

		public void Dispose()
		{
			transform.Dispose();
		}
	}

	/// <summary>
	/// Scales around a GUI point, by one factor or by separate x and y factors.
	/// </summary>
	public struct GUIScale : IDisposable
	{
		GUITransform transform;

		public GUIScale(Vector2 pivot, float scale)
			: this(pivot, scale, scale)
		{
		}

		public GUIScale(Vector2 pivot, float scaleX, float scaleY)
		{
			transform = GUITransform.AroundPivot(pivot, Quaternion.identity, new Vector3(scaleX, scaleY, 1));
		}

		public void Dispose()
		{
			transform.Dispose();
		}
	}

	/// <summary>
	/// Moves drawing by x, y GUI units.
	/// </summary>
	public struct GUIOffset : IDisposable
	{
		GUITransform transform;

		public GUIOffset(float x, float y)
		{
			transform = new GUITransform(Matrix4x4.TRS(new Vector3(x, y, 0), Quaternion.identity, Vector3.one));
		}

		public void Dispose()
		{
			transform.Dispose();
		}
	}

	/// <summary>
	/// Sets a style's text alignment.
	/// </summary>
	public struct SkinAlignment : IDisposable
	{
		GUIStyle style;
		TextAnchor old;

		public SkinAlignment(GUIStyle style, TextAnchor alignment)
		{
			this.style = style;
			old = style.alignment;
			style.alignment = alignment;
		}

		public void Dispose()
		{
			if (style != null)
			{
				style.alignment = old;
				style = null;
			}
		}
	}

	/// <summary>
	/// Sets a style's word wrap.
	/// </summary>
	public struct SkinWrapping : IDisposable
	{
		GUIStyle style;
		bool old;

		public SkinWrapping(GUIStyle style, bool wordWrap)
		{
			this.style = style;
			old = style.wordWrap;
			style.wordWrap = wordWrap;
		}

		public void Dispose()
		{
			if (style != null)
			{
				style.wordWrap = old;
				style = null;
			}
		}
	}
}
