/*
 * Base for IMGUI controls: subclasses report a desired size and draw into a rect, while static
 * helpers give mouse hit-testing, click detection and sprite drawing.
 */
using System;
using UnityEngine;

public abstract class UIControl : MonoBehaviour
{
	public abstract Vector2 GetDesiredSize();

	public static bool IsMouseOver(Rect rect)
	{
		Vector3 mousePos = Input.mousePosition;
		// Input.mousePosition has y upward, while IMGUI y runs downward.
		mousePos.y = Screen.height - mousePos.y - 1;
		mousePos = GUIUtility.ScreenToGUIPoint(mousePos);

		return rect.Contains(mousePos);
	}

	public static bool IsClicked(Rect rect)
	{
		if (!GUI.enabled)
		{
			return false;
		}

		bool mouseOver = IsMouseOver(rect);
		int controlID = GUIUtility.GetControlID(FocusType.Passive, rect);

		if (Event.current.type == EventType.MouseDown && mouseOver && GUIUtility.hotControl == 0)
		{
			GUIUtility.hotControl = controlID;
		}
		// Any mouse-up inside the rect counts as a click, and the event is consumed so later
		// controls see it as used.
		if (Event.current.type == EventType.MouseUp)
		{
			if (GUIUtility.hotControl == controlID)
			{
				GUIUtility.hotControl = 0;
			}
			if (mouseOver)
			{
				Event.current.Use();
				if (VibrationManager.Instance != null)
				{
					VibrationManager.Instance.VibrateSmall();
				}
				return true;
			}
		}

		return false;
	}

	public virtual void Draw(Rect btnRect)
	{

	}

	public static void DrawSprite(Rect rect, Sprite sprite)
	{
		if (sprite == null || sprite.Texture == null)
		{
			return;
		}

		var uvs = sprite.ScaledUVs;
		if (Event.current.type == EventType.Repaint)
		{
			// Drawing happens on Repaint only, and halving GUI.color brings it to DrawTexture's
			// neutral 0.5 tint.
			Graphics.DrawTexture(rect, sprite.Texture, uvs, 0, 0, 0, 0, GUI.color / 2.0f);
		}
	}
}
