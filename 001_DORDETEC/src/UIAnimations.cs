/*
 * Three UIAnimation subclasses each modify a shared AnimationResults in place from an eased
 * progress value and then pass on to the base Animate. Swing blends the rect's center from Origin
 * toward its incoming center and adds a Swing offset, pan shifts the center, and alpha scales
 * opacity.
 */
using UnityEngine;

public class SwingAnimation : UIAnimation
{
	public Vector2 Origin;
	public Vector2 Swing;
	
	public override void Animate (ref AnimationResults res, float lerp)
	{
		float easedLerp = EasedValue(lerp);
		float swingLerp = Easing.PowerInOut(0f, 1f, 2f, easedLerp);
		
		res.Rect.center =
			Vector2.Lerp(Origin, res.Rect.center, easedLerp) +
			Swing * swingLerp;
		
		base.Animate(ref res, lerp);
	}
}

public class PanAnimation : UIAnimation
{
	public Vector2 StartOffset = new Vector2(0, 0);
	public Vector2 EndOffset = new Vector2(0, 200);
	
	public PanAnimation()
	{
	}

	public PanAnimation(Vector2 start, Vector2 end)
	{
		StartOffset = start;
		EndOffset = end;
	}

	public override void Animate (ref AnimationResults res, float lerp)
	{
		float easedLerp = EasedValue(lerp);
		
		// Adds to the center instead of setting it, so it stacks with earlier changes; with the
		// default offsets and an eased value of 0.5, the center moves by (0, 100).
		res.Rect.center += StartOffset + (EndOffset - StartOffset) * easedLerp;
		
		base.Animate(ref res, lerp);
	}
}

public class AlphaAnimation : UIAnimation
{
	public float From = 0;
	public float To = 1;
	
	public AlphaAnimation(float from, float to)
	{
		From = from;
		To = to;
	}
	
	public override void Animate (ref AnimationResults res, float lerp)
	{
		// Multiplies instead of assigning, so it combines with other alpha changes made to the
		// same results.
		res.Alpha *= Mathf.Lerp(From, To, EasedValue(lerp));
		
		base.Animate(ref res, lerp);
	}
}
