/*
 * Draws an optional Sprite in its rect and sizes itself to it, or to zero without one.
 */
using UnityEngine;

public class Image : UIControl
{
	public Sprite Sprite;

	public override Vector2 GetDesiredSize()
	{
		return Sprite != null ? Sprite.DesiredSize : Vector2.zero;
	}

	public override void Draw(Rect btnRect)
	{
		if (Sprite != null)
		{
			DrawSprite(btnRect, Sprite);
		}

		base.Draw(btnRect);
	}
}
