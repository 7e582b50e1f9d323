/*
 * Wraps a GUIStyle as a UI control for measuring and drawing boxed text or content.
 */
using UnityEngine;

public class UIStyle : UIControl
{
	public GUIStyle Style;
	private GUIContent _contentCache;

	public float LineHeight { get { return Style.lineHeight; } }

	/// <summary>
	/// Returns the background texture size when there is one, else zero width and one line of
	/// height.
	/// </summary>
	public override Vector2 GetDesiredSize()
	{
		if (Style.normal.background != null)
		{
			return Style.normal.background.Size();
		}
		else
		{
			return new Vector2(0.0f, Style.lineHeight);
		}
	}

	public Vector2 CalcSize(string str)
	{
		// One GUIContent is reused for string measurements instead of allocating one per call.
		if (_contentCache == null)
		{
			_contentCache = new GUIContent(str);
		}
		else
		{
			_contentCache.text = str;
		}

		return Style.CalcSize(_contentCache);
	}

	public float CalcHeight(string str, float width)
	{
		if (_contentCache == null)
		{
			_contentCache = new GUIContent(str);
		}
		else
		{
			_contentCache.text = str;
		}

		return Style.CalcHeight(_contentCache, width);
	}

	public Vector2 CalcSize(GUIContent content)
	{
		// Adds one pixel to each dimension.
		return Style.CalcSize(content) + Vector2.one;
	}

	public override void Draw(Rect rect)
	{
		GUI.Box(rect, (Texture)null, Style);

		base.Draw(rect);
	}

	public void Draw(Rect rect, GUIContent content)
	{
		// Draws the style's background first, then the content over it.
		GUI.Box(rect, (Texture)null, Style);
		GUI.Box(rect, content, Style);
	}

	public void Draw(Rect rect, string label)
	{
		GUI.Box(rect, label, Style);
	}
}
