using UnityEngine;

/// <summary>
/// Rect helpers. "Normalised" values are fractions of the rect (0 left or top, 1 right or bottom);
/// "N" offsets are in multiples of the rect's own size.
/// </summary>
public static class RectEx
{
	public static Rect Anchor(this Rect rect, Vector2 size, UIScale.Function scale)
	{
		return Anchor(rect, size, scale, new Vector2(0.5f, 0.5f));
	}

	public static Rect Anchor(this Rect rect, Vector2 size, UIScale.Function scale, Vector2 anchor)
	{
		return UIUtility.UIUtility.Anchor(rect, size, scale, anchor);
	}

	public static Rect Inset(this Rect rect, float left, float top, float right, float bottom)
	{
		return new Rect(rect.x + left, rect.y + top, rect.width - left - right, rect.height - top - bottom);
	}

	/// <summary>
	/// The part of the rect between the normalised corners, so (0, 0.5, 1, 1) is the bottom half.
	/// </summary>
	public static Rect MinMaxNormalised(this Rect rect, float xMin, float yMin, float xMax, float yMax)
	{
		return Rect.MinMaxRect(rect.LerpX(xMin), rect.LerpY(yMin), rect.LerpX(xMax), rect.LerpY(yMax));
	}

	public static Rect Offset(this Rect rect, float x, float y)
	{
		return new Rect(rect.x + x, rect.y + y, rect.width, rect.height);
	}

	public static Rect OffsetN(this Rect rect, float x, float y)
	{
		return Offset(rect, x * rect.width, y * rect.height);
	}

	public static Rect OffsetN(this Rect rect, Vector2 offset)
	{
		return OffsetN(rect, offset.x, offset.y);
	}

	public static Rect ScaleAroundAnchor(this Rect rect, float scale)
	{
		return ScaleAroundAnchor(rect, new Vector2(scale, scale), new Vector2(0.5f, 0.5f));
	}

	/// <summary>
	/// The anchor is normalised within the rect and stays in place.
	/// </summary>
	public static Rect ScaleAroundAnchor(this Rect rect, Vector2 scale, Vector2 anchor)
	{
		return ScaleAroundPivot(rect, scale, rect.Lerp(anchor.x, anchor.y));
	}

	/// <summary>
	/// The pivot is a GUI point. A negative scale mirrors the rect across the pivot, and the result
	/// keeps a positive size.
	/// </summary>
	public static Rect ScaleAroundPivot(this Rect rect, Vector2 scale, Vector2 pivot)
	{
		float x0 = pivot.x + (rect.xMin - pivot.x) * scale.x, x1 = pivot.x + (rect.xMax - pivot.x) * scale.x;
		float y0 = pivot.y + (rect.yMin - pivot.y) * scale.y, y1 = pivot.y + (rect.yMax - pivot.y) * scale.y;
		return Rect.MinMaxRect(Mathf.Min(x0, x1), Mathf.Min(y0, y1), Mathf.Max(x0, x1), Mathf.Max(y0, y1));
	}

	public static Rect Lerp(this Rect from, Rect to, float t)
	{
		return new Rect(Mathf.Lerp(from.x, to.x, t), Mathf.Lerp(from.y, to.y, t),
			Mathf.Lerp(from.width, to.width, t), Mathf.Lerp(from.height, to.height, t));
	}

	/// <summary>
	/// The point at normalised (x, y), so (0.5, 0.5) is the centre.
	/// </summary>
	public static Vector2 Lerp(this Rect rect, float x, float y)
	{
		return new Vector2(rect.LerpX(x), rect.LerpY(y));
	}

	public static float LerpX(this Rect rect, float x)
	{
		return rect.x + rect.width * x;
	}

	public static float LerpY(this Rect rect, float y)
	{
		return rect.y + rect.height * y;
	}

	public static Vector2 Size(this Rect rect)
	{
		return new Vector2(rect.width, rect.height);
	}
}
