/*
 * Scales the animated rect around a normalised anchor. The scale is interpolated from StartScale
 * to EndScale by eased progress, and the base animation then runs.
 */
using UIUtility;
using UnityEngine;

public class ScaleAnimation : UIAnimation
{
	public bool Inverse;
	public Vector2 Anchor = new Vector2(0.5f, 0.5f);

	public Vector2 StartScale = Vector2.zero;
	public Vector2 EndScale = Vector2.one;

	public ScaleAnimation()
	{

	}

	public ScaleAnimation(Vector2 start, Vector2 end) : this(start, end, new Vector2(0.5f, 0.5f))
	{

	}

	public ScaleAnimation(Vector2 start, Vector2 end, Vector2 anchor)
	{
		StartScale = start;
		EndScale = end;
		Anchor = anchor;
	}

	public override void Animate(ref AnimationResults res, float lerp)
	{
		float easedlerp = EasedValue(lerp);
		var scale = StartScale + (EndScale - StartScale) * easedlerp;

		// A scale within about 0.01 of one leaves the rect untouched. For example, EndScale of one
		// at lerp 1 changes nothing.
		if ((scale - Vector2.one).sqrMagnitude > 0.0001f)
		{
			if (Inverse)
			{
				scale = new Vector2(1.0f / scale.x, 1.0f / scale.y);
			}
			if (Mathf.Abs(scale.x) < 0.0001f || Mathf.Abs(scale.y) < 0.0001f)
			{
				// A near-zero scale (after any inversion) returns early, so base.Animate is
				// skipped for that frame.
				return;
			}
			res.Rect = res.Rect.ScaleAroundAnchor(scale, Anchor);
		}

		base.Animate(ref res, lerp);
	}
}
