/*
 * Scales the animated rect around a pivot point. The pivot is a screen-normalised position, or an
 * absolute GUI position when either coordinate exceeds one.
 */
using UIUtility;
using UnityEngine;

public class ScaleAroundPivotAnimation : UIAnimation
{
	public bool Inverse;
	public Vector2 Pivot = new Vector2(0.0f, 0.0f);

	public Vector2 StartScale = Vector2.zero;
	public Vector2 EndScale = Vector2.one;

	public ScaleAroundPivotAnimation()
	{

	}

	/// <summary>
	/// The two-argument form pivots at (0.5, 0.5), unlike the field default of (0, 0).
	/// </summary>
	public ScaleAroundPivotAnimation(Vector2 start, Vector2 end) : this(start, end, new Vector2(0.5f, 0.5f))
	{

	}

	public ScaleAroundPivotAnimation(Vector2 start, Vector2 end, Vector2 pivot)
	{
		StartScale = start;
		EndScale = end;
		Pivot = pivot;
	}

	public override void Animate(ref AnimationResults res, float lerp)
	{
		float easedlerp = EasedValue(lerp);
		var scale = StartScale + (EndScale - StartScale) * easedlerp;

		if ((scale - Vector2.one).sqrMagnitude > 0.0001f)
		{
			if (Inverse)
			{
				scale = new Vector2(1.0f / scale.x, 1.0f / scale.y);
			}
			if (Mathf.Abs(scale.x) < 0.0001f || Mathf.Abs(scale.y) < 0.0001f)
			{
				return;
			}
			var anchor = Pivot;
			// A pivot with both coordinates at most 1 is mapped onto the screen bounds. For
			// example, (0.5, 0.5) becomes the screen centre.
			if (anchor.x <= 1 && anchor.y <= 1)
			{
				anchor = RectEx.Lerp(ScreenExt.Bounds, anchor.x, anchor.y);
			}
			res.Rect = res.Rect.ScaleAroundPivot(scale, anchor);
		}

		base.Animate(ref res, lerp);
	}
}
