/*
 * Immediate-mode GUI helpers that draw buttons in shared styles and report clicks. The DrawButton
 * overloads all lead into the GUIContent version, which draws an optional label slice, then a
 * frame that crossfades between the normal and selected styles, then the icon; a click plays the
 * button sound. GetButtonRect lays out a row of equal buttons, and FramedButton draws an icon and
 * text centered over a translucent panel.
 */
using UnityEngine;

public class UIResources : MonoBehaviour
{
	public UIStyle		WindowFrame;
	public UIStyle		LabelFont;
	public UIStyle		ItemFrame;
	public UIStyle		WhitePanel;
	public UIStyle		ItemSelected;
	
	public SoundGenerator ButtonClick;
	
	/// <summary>
	/// Shared by every string-label call, with its text overwritten each time, so a caller must not
	/// keep it across calls.
	/// </summary>
	GUIContent			tmpTxtLabel = new GUIContent();
	
	public bool DrawButton (Rect rect, Texture2D icon, float iconPadding = 0, bool enableInput = true, float selected = 0)
	{
		// A null GUIContent makes the shared overload skip the label slice.
		return DrawButton(rect, icon, null as GUIContent, iconPadding, enableInput, selected);
	}

	public bool DrawButton (Rect rect, Texture2D icon, string label, float iconPadding = 0, bool enableInput = true, float selected = 0)
	{
		tmpTxtLabel.text = label;
		return DrawButton(rect, icon, tmpTxtLabel, iconPadding, enableInput, selected);
	}

	public bool DrawButton (Rect rect, Texture2D icon, GUIContent label, float iconPadding = 0, bool enableInput = true, float selected = 0)
	{
		using (var group = new UIUtility.Group(rect))
		{
			if (label != null)
			{
				using (var labelGroup = group.HeightSlice(LabelFont.Style.lineHeight, true))
				{
					LabelFont.Draw (labelGroup, label);
				}
			}

			// Icon size, or 64x64 without an icon, plus padding on both sides. For example, a
			// 128x128 icon with padding 8 gives 144x144, which is then anchored at the center with
			// uniform scale.
			Vector2 groupSize = (icon != null ? icon.Size() : new Vector2(64, 64)) + Vector2.one * iconPadding * 2;
			
			using (var iconGroup = group.Clone().Anchor(groupSize, new Vector2(0.5f, 0.5f), UIScale.Uniform))
			{
				for (int i = 0; i < 2; i++)
				{
					// Index 0 is the normal frame and index 1 the selected frame, each drawn at
					// opacity 1 - |selected - i|. So selected 0 shows only the normal frame, 1
					// only the selected frame, and 0.25 draws normal at 0.75 and selected at 0.25.
					float lerp = 1 - Mathf.Abs(selected - i);
					if (lerp <= 0)  continue;
					
					var frame = i == 0 ? ItemFrame : ItemSelected;
					
					using (var alpha = new UIUtility.GUIAlpha(lerp))
						frame.Draw (iconGroup);
					
					if (icon != null)
					{
						// Padding is given in icon pixels, so it is scaled by the same factor the
						// frame was scaled from the icon-plus-padding size.
						float scale = Mathf.Min(iconGroup.width / groupSize.x, iconGroup.height / groupSize.y);
						
						GUI.DrawTexture(
							iconGroup.Inset(iconPadding * scale),
							icon);
					}
				}
			}
		}
		
		// The click test covers the whole rect, label included. When input is disabled it is
		// skipped, so no sound plays.
		bool isClicked = enableInput && UIControl.IsClicked(rect);
		if (isClicked)
		{
			ButtonClick.Play();
		}
			
		return isClicked;
	}
	
	public Rect GetButtonRect (Rect area, int id, int count)
	{
		// Defaults to 256x256 buttons.
		return GetButtonRect(area, new Vector2(256,256), id, count);
	}
	
	public Rect GetButtonRect (Rect area, Vector2 btnSize, int id, int count)
	{
		// A row of count buttons side by side. For example, three 256x256 buttons make a 768x256
		// group anchored in the area and split into three columns, and id picks the column.
		Vector2 groupSize = new Vector2(btnSize.x * count, btnSize.y);
		
		using (var group = new UIUtility.Group(area).Anchor(groupSize))
		using (var grid = group.Grid(count, 1))
		{
			return grid.Cell(id, 0);
		}
	}
	
	public bool FramedButton (Rect rect, Texture2D icon, string text, UIStyle textStyle, bool enabled)
	{
		if (textStyle == null)
		{
			textStyle = LabelFont;
		}
		
		// Missing text and a missing icon each add zero width, so the centered cell is sized to
		// whatever is present.
		Vector2 textSize = string.IsNullOrEmpty(text) ? Vector2.zero : textStyle.CalcSize(text);
		Vector2 iconSize = icon != null ? icon.SizeWithHeight(rect.height) : Vector2.zero;
		
		using (var bounds = new UIUtility.Group(rect))
		using (var cellGroup = bounds.HCenter(textSize.x + iconSize.x))
		{
			using (var alpha = new UIUtility.GUIAlpha(0.3f))
			{
				// Negative insets enlarge the translucent panel past the cell; one side stays
				// flush when an icon is present.
				WhitePanel.Draw(cellGroup.Clone().Inset( -4, 0, icon != null ? 0 : -4, 0 ));
			}
			
			if (icon != null)
			{
				using (var iconGroup = cellGroup.WidthSlice(iconSize.x, true).Anchor(iconSize))
				{
					GUI.DrawTexture(iconGroup, icon);
				}
			}
			
			if (!string.IsNullOrEmpty(text))
			{
				using (var textGroup = cellGroup.Clone())
				using (var alpha = new UIUtility.GUIAlpha(enabled ? 1f : 0.5f))
				using (new UIUtility.SkinAlignment(textStyle.Style, TextAnchor.MiddleLeft))
				{
					textStyle.Draw(textGroup.Bounds, text);
				}
			}
		}
		
		// Unlike DrawButton, this reports clicks whatever enabled is, and plays no sound.
		return UIControl.IsClicked (rect);
	}
}
