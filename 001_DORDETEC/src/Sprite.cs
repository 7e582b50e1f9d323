/*
 * Texture region for UI drawing, stored in pixel or 0–1 units and turned into Unity UVs.
 */
using System;
using UnityEngine;

[Serializable]
public class Sprite
{
	public Texture2D Texture;
	public Rect SourceUVs = new Rect(0, 0, 1, 1);
	public float Scale = 0.5f;

	/// <summary>
	/// UVs converted to unity coordinates.
	/// </summary>
	public Rect ScaledUVs
	{
		get
		{
			return GenerateScaledRect(Texture, SourceUVs);
		}
	}

	public static Rect GenerateScaledRect(Texture2D tex, Rect uvs)
	{
		var ret = uvs;
		if (tex != null)
		{			
			// Any edge past 1 marks pixel units: a 64×32 region at (0,0) on a 256×256 texture
			// becomes (0,0,0.25,0.125), then y flips to 1 − 0.125 = 0.875.
			if (ret.xMax > 1.0f || ret.yMax > 1.0f)
			{
				ret.x /= tex.width;
				ret.y /= tex.height;
				ret.width /= tex.width;
				ret.height /= tex.height;
			}
		}

		ret.y = 1.0f - (ret.y + ret.height);
		return ret;
	}

	public Vector2 DesiredSize
	{
		get
		{
			var uvs = ScaledUVs;
			return Vector2.Scale(uvs.Size(), Texture.Size()) * Scale;
		}
	}
}
