/*
 * Extension helpers that convert Vector3 to Vector2 and position plus size to Rect, read and scale
 * texture sizes, wrap vector length and normalising, replace a colour's alpha and pick a random
 * array item; none keeps state.
 */
using UnityEngine;

public static class UnityHelper
{
	public static Vector2 XY(this Vector3 v)
	{
		return new Vector2(v.x, v.y);
	}

	public static Vector2 Size(this Texture2D texture)
	{
		return new Vector2(texture.width, texture.height);
	}

	/// <summary>
	/// The texture's size scaled to the given height, keeping its aspect.
	/// </summary>
	public static Vector2 SizeWithHeight(this Texture2D texture, float height)
	{
		// Width is scaled by height over the texture's height, so a 200×100 texture at height 50
		// gives 100×50; a texture height of 0 makes the float division give infinity or NaN.
		return new Vector2(texture.width * height / texture.height, height);
	}

	/// <summary>
	/// The rect whose top-left corner is position.
	/// </summary>
	public static Rect ToRect(Vector2 position, Vector2 size)
	{
		return new Rect(position.x, position.y, size.x, size.y);
	}

	public static float Length(this Vector2 v)
	{
		return Mathf.Sqrt(v.sqrMagnitude);
	}

	public static float LengthSquared(this Vector2 v)
	{
		return v.sqrMagnitude;
	}

	public static Vector2 Normalized(this Vector2 v)
	{
		return v.normalized;
	}

	public static Vector2 ToVector2(this Vector2 v)
	{
		return v;
	}

	public static Color CloneAlpha(this Color color, float alpha)
	{
		// Color is a struct, so this edits a copy and the caller's colour keeps its alpha.
		color.a = alpha;
		return color;
	}

	public static T SelectRandom<T>(this T[] items)
	{
		// The int overload of Random.Range excludes its maximum, so the index runs from 0 to
		// Length − 1.
		return items[Random.Range(0, items.Length)];
	}
}
