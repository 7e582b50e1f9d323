using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds flat strip meshes that widen with depth, and lays them out as vertex rows along Forward
/// with vertices spread along Right. Both working lists are shared, so generation is not reentrant.
/// </summary>
public class StripRenderer
{
	/// <summary>
	/// The height at the genearated points is needed to be calculated from genrated points
	/// And this is basically what this callback is - to get the height we need to set to a point
	/// so it looks flat at the same angle you are looking at it. 
	/// NOTE: it's expected that this callback function is called internally after vertex points are generated and before they are used
	/// otherwise there is no reason to set it as this callback property. Alternatively it can be implemented other ways.
	/// </summary>
	public StripRenderer.HeightAtCallback HeightAtPos;

	/// <summary>
	/// Function to calcualte width at depth
	/// </summary>
	public Func<float, float> WidthAtDepth;

	/// <summary>
	/// Function to calculate color at depth
	/// </summary>
	public Func<float, Strip, Color> ColorAtDepth;

	/// <summary>
	/// A list of Strips to generate. You will be adding strips to this list and populating their params
	/// </summary>
	public List<Strip> Strips = new List<Strip>();

	/// <summary>
	/// These constants shape the subdivision curves. DepthOffsetZ must stay above zero, and so must
	/// depth plus DepthOffsetX, or the density math divides by zero or changes sign.
	/// </summary>
	public float DepthOffsetX = 30f;
	public float DepthOffsetZ = 15f;
	public float DepthPower = 0.3f;
	public float DepthScaleX = 5f;
	public float DepthScaleZ = 5f;

	/// <summary>
	/// The vector pointing right
	/// </summary>
	public Vector3 Right = Vector3.right;

	/// <summary>
	/// The vector pointing forward
	/// </summary>
	public Vector3 Forward = Vector3.forward;

	/// <summary>
	/// This function is expected to return true if a vertex located at v1 is further right than a vertex at v2
	/// A better singnature would be to pass indices, but then it will be tied to the particular list indexing,
	/// and this DefaultPointPassed can be used as a default value in other implementations of this algorithm anyway
	/// </summary>
	public Func<Vector3, Vector3, bool> IsPointPassed = DefaultPointPassed;

	/// <summary>
	/// Scratch buffers are reused on every generation to avoid allocations. Each result is copied
	/// out with ToArray before it is returned.
	/// </summary>
	private List<VertexPositionColorTexture> vlist = new List<VertexPositionColorTexture>();
	private List<short> ilist = new List<short>();

	public struct VertexPositionColorTexture
	{
		public Vector3 Position;
		public Color Color;
		public Vector2 TextureCoordinate;

		public VertexPositionColorTexture(Vector3 pos, Color col, Vector2 tex)
		{
			Position = pos;
			Color = col;
			TextureCoordinate = tex;
		}
	}

	/// <summary>
	/// A Strip is a base class for generatof strip geometry. You need to add instances of this class
	/// to a renderer list and fill the missing values before calling GenerateStirpGeometry(..)
	/// </summary>
	public class Strip
	{
		/// <summary>
		/// start depth of generation
		/// </summary>
		public readonly float DepthStart;
		/// <summary>
		/// end depth of generation
		/// </summary>
		public readonly float DepthEnd;

		/// <summary>
		/// Height offset at the strip start. Needed to extrude visual strips
		/// </summary>
		public float HeightStart = 0f;
		/// <summary>
		/// Height offset at the strip end. Needed to extrude visual strips
		/// </summary>
		public float HeightEnd = 0f;

		/// <summary>
		/// Number of subdivsions in Z axis (depth). If set to -1 it will be calcylated automatically
		/// Default value: -1
		/// </summary>
		public int SubdivZ = -1;
		/// <summary>
		/// Number of subdivisions in X axis (horizontal) at the strip start. If set to -1 it will be calculated automatically
		/// Default value: -1
		/// </summary>
		public int SubdivXStart = -1;
		/// <summary>
		/// Number of subdivisions in X axis (horizontal) at the strip end. If set to -1 it will be calculated automatically
		/// Default value: -1
		/// </summary>
		public int SubdivXEnd = -1;
		/// <summary>
		/// Color at strip start depth. If this is set to any alpha >0 the renderer won't be using ColorAtDepth(..) function
		/// </summary>
		public Color ColorStart = Color.clear;
		/// <summary>
		/// Color at the end of a strip. Used when ColorStart has any alpha >0
		/// </summary>
		public Color ColorEnd = Color.clear;

		/// <summary>
		/// Generated vertices
		/// </summary>
		public VertexPositionColorTexture[] Vertices;
		/// <summary>
		/// Generatoed indices
		/// </summary>
		public short[] Indices;

		public Strip(float depthStart, float depthEnd)
		{
			DepthStart = depthStart;
			DepthEnd = depthEnd;
		}
	}
	public delegate float HeightAtCallback(float x, float y);

	private static bool DefaultPointPassed(Vector3 v1, Vector3 v2)
	{
		return v1.x > v2.x;
	}

	private Color GetColorAtDepth(float depth, Strip strip)
	{
		return this.ColorAtDepth(depth, strip);
	}

	/// <summary>
	/// This gives fewer horizontal vertices at greater depth. With defaults, depth 0 gives 30*5/30
	/// = 5 and depth 30 gives 2.5.
	/// </summary>
	private float SubdivXAtDepth(float depth)
	{
		return this.DepthOffsetX * this.DepthScaleX / (depth + this.DepthOffsetX);
	}
	/// <summary>
	/// Maps depth to a cumulative row count that grows more slowly as depth increases. With
	/// defaults, depth 15 gives 15*15*5/30 = 37.5.
	/// </summary>
	private float SubdivZAtDepth(float depth)
	{
		return this.DepthOffsetZ * depth * this.DepthScaleZ / (depth + this.DepthOffsetZ);
	}
	/// <summary>
	/// This is the inverse of SubdivZAtDepth only when DepthOffsetZ equals 1. The renderer in
	/// WaterVisual uses DepthOffsetZ = 100 and DepthScaleZ = 1, so the two functions do not
	/// round-trip there.
	/// </summary>
	private float DepthAtSubdivZ(float subdiv)
	{
		return subdiv / (this.DepthScaleZ - subdiv / this.DepthOffsetZ);
	}

	/// <summary>
	/// The result is rounded up so that a nonzero span always gets at least one row.
	/// </summary>
	private int SubdivisionsBetween(float depthStart, float depthEnd)
	{
		float start = SubdivZAtDepth(depthStart);
		float end = SubdivZAtDepth(depthEnd);

		return Mathf.CeilToInt(end - start);
	}

	/// <summary>
	/// With no WidthAtDepth set, the width equals the depth, so a negative depth gives a negative
	/// width.
	/// </summary>
	private float GetWidthAt(float depth)
	{
		if (this.WidthAtDepth != null)
			return this.WidthAtDepth(depth);
		return depth;
	}

	/// <summary>
	/// Add a strip to the list of strips to be generated
	/// this can be skipped
	/// </summary>
	/// <param name="strip"></param>
	public Strip AddStrip(Strip strip)
	{
		// A value of -1 means "auto". The depth count has a floor of 2 because GenerateGeometry
		// divides by subdivZ - 1, so 1 would divide by zero.
		if (strip.SubdivZ == -1)
		{
			strip.SubdivZ = Math.Max(SubdivisionsBetween(strip.DepthStart, strip.DepthEnd), 2);
		}
		if (strip.SubdivXStart == -1)
		{
			strip.SubdivXStart = Mathf.CeilToInt(this.SubdivXAtDepth(strip.DepthStart));
		}
		if (strip.SubdivXEnd == -1)
		{
			strip.SubdivXEnd = Mathf.CeilToInt(this.SubdivXAtDepth(strip.DepthEnd));
		}
		// Geometry is built before the strip is listed, so every strip in Strips already has
		// Vertices and Indices.
		this.GenerateStirpGeometry(strip);
		this.Strips.Add(strip);
		return strip;
	}

	/// <summary>
	/// Generated vertices and indices for you based on the dataa you provided for the strip
	/// </summary>
	/// <param name="strip">the strip to generate vertices for</param>
	public void GenerateStirpGeometry(Strip strip)
	{
		float widthStart = this.GetWidthAt(strip.DepthStart);
		float widthEnd = this.GetWidthAt(strip.DepthEnd);
		this.GenerateGeometry(strip, strip.ColorStart, strip.ColorEnd, widthStart, widthEnd, strip.SubdivXStart, strip.SubdivXEnd, strip.DepthStart, strip.DepthEnd, strip.SubdivZ, out strip.Vertices, out strip.Indices);
	}

	/// <summary>
	/// Generated vertices and indices for you based on the values you provided
	/// </summary>
	/// <param name="strip">A Strip which is a class with params needed for this method. This class contains depths for which this method generates vertices and indices, as well as other params needed for the generation</param>
	/// <param name="colorStart">The color at the near side of the geomotery</param>
	/// <param name="colorEnd">The color at thr far side of the geometry</param>
	/// <param name="widthStart">The width at the near side of the geometry</param>
	/// <param name="widthEnd">The width at the far side of the geometry</param>
	/// <param name="subdivXStart">Number of subdivisions (vertexlines) across the geometry at the near side</param>
	/// <param name="subdivXEnd">Number of subdivisions (vertexlines) across the geometry at the far side</param>
	/// <param name="depthStart">Near side depth</param>
	/// <param name="depthEnd">Far side depth</param>
	/// <param name="subdivZ">Number of subdivisions along the Z (depth) </param>
	/// <param name="vertices">Generated vertices as an out paramter</param>
	/// <param name="indices">Generated indices as an out paramtere</param>
	public void GenerateGeometry(Strip strip, Color colorStart, Color colorEnd, float widthStart, float widthEnd, int subdivXStart, int subdivXEnd, float depthStart, float depthEnd, int subdivZ, out StripRenderer.VertexPositionColorTexture[] vertices, out short[] indices)
	{
		// Rows are placed evenly in SubdivZ space, not in depth space, so rows bunch up where
		// SubdivZAtDepth rises fastest.
		vlist.Clear();
		ilist.Clear();

		float start = SubdivZAtDepth(depthStart);
		float end = SubdivZAtDepth(depthEnd);

		for (int j = 0; j < subdivZ; j++)
		{
			// gradientSubdiv0 belongs to the previous row. For j = 0 it is negative, but that
			// value is only used when a triangle is built, and that step is skipped for j = 0.
			float gradientSubdiv0 = (float)(j - 1) / (float)(subdivZ - 1);
			float gradientSubdiv1 = (float)j / (float)(subdivZ - 1);
			float depth0 = DepthAtSubdivZ(Mathf.Lerp(start, end, gradientSubdiv0));
			float depth1 = DepthAtSubdivZ(Mathf.Lerp(start, end, gradientSubdiv1));
			int subdivX0 = Mathf.RoundToInt(Mathf.Lerp(subdivXStart, subdivXEnd, gradientSubdiv0));
			int subdivX1 = Mathf.RoundToInt(Mathf.Lerp(subdivXStart, subdivXEnd, gradientSubdiv1));

			// Only the current row (line 1) is emitted here. The previous row was already emitted
			// on the last pass of j, which keeps the rows contiguous in vlist.
			for (int line = 1; line < 2; line++)
			{
				float gradientSubdiv = (line == 0) ? gradientSubdiv0 : gradientSubdiv1;
				int subdivX = (line == 0) ? subdivX0 : subdivX1;
				float depth = (line == 0) ? depth0 : depth1;

				float width = Mathf.Lerp(widthStart, widthEnd, gradientSubdiv);
				// A start color with any alpha overrides the ColorAtDepth callback. With alpha
				// exactly 0 the callback must be set.
				Color color = colorStart.a > 0 ? Color.Lerp(colorStart, colorEnd, gradientSubdiv) : GetColorAtDepth(depth, strip);

				for (int i = 0; i < subdivX; i++)
				{
					// subdivX must be at least 2. With 1 this divides by zero and yields a NaN
					// position.
					float subdiv = (float)i / (float)(subdivX - 1);
					float depthX = Mathf.Lerp(-width, width, subdiv) * 0.5f;
					// The texture u holds the horizontal offset and v holds the depth gradient
					// (0..1). UpdateVertices reads v back to interpolate the strip height.
					vlist.Add(new StripRenderer.VertexPositionColorTexture(this.Right * depthX + this.Forward * depth, color, new Vector2(depthX, gradientSubdiv)));
				}
			}

			if (j == 0)
				continue;

			// The previous row starts subdivX0 + subdivX1 entries from the end. This relies on the
			// previous row having been emitted with exactly subdivX0 vertices.
			int start0 = vlist.Count - subdivX1 - subdivX0;
			int start1 = vlist.Count - subdivX1;

			int i0 = 0;
			int i1 = 0;

			// This zips two rows of different lengths into triangles, always advancing the row
			// whose next vertex lies further left. That yields (subdivX0 - 1) + (subdivX1 - 1)
			// triangles per band.
			while (i0 < subdivX0 - 1 || i1 < subdivX1 - 1)
			{
				bool p = false;
				if (i0 >= subdivX0 - 1)
				{
					p = true;
				}
				else if (i1 >= subdivX1 - 1)
				{
					p = false;
				}
				else
				{
					Vector3 fartherPointTop = vlist[start0 + i0].Position;
					Vector3 nearerPointTop = vlist[start0 + i0 + 1].Position;

					Vector3 fartherPointBot = vlist[start1 + i1].Position;
					Vector3 nearerPointBot = vlist[start1 + i1 + 1].Position;

					p = IsPointPassed(nearerPointTop, nearerPointBot);
				}

				if (p)
				{
					// The vertices are indexed as short, so a strip must hold at most 32767
					// vertices.
					ilist.Add((short)(start1 + i1));
					ilist.Add((short)(start1 + i1 + 1));
					ilist.Add((short)(start0 + i0));

					i1++;
				}
				else
				{
					ilist.Add((short)(start0 + i0 + 1));
					ilist.Add((short)(start0 + i0));
					ilist.Add((short)(start1 + i1));

					i0++;
				}
			}
		}

		vertices = vlist.ToArray();
		indices = ilist.ToArray();
	}

	/// <summary>
	/// Calcualte final vertex positions with spartial and animated XYZ values
	/// and applies them to the vertices in the strip
	/// </summary>
	/// <param name="offset">The offset of the strip itself</param>
	/// <param name="strip">The strip whichs vertices we need to animate/prepare for rendering</param>
	public void UpdateVertices(Vector3 offset, Strip strip)
	{
		for (int i = 0; i < strip.Vertices.Length; i++)
		{
			StripRenderer.VertexPositionColorTexture vertex = strip.Vertices[i];
			vertex.Position.y = 0f;
			if (this.HeightAtPos != null)
				vertex.Position.y = this.HeightAtPos(offset.x + vertex.Position.x, offset.z + vertex.Position.z);
			float gradientSubdiv = vertex.TextureCoordinate.y;
			// The v coordinate (0 at the near row, 1 at the far row) blends HeightStart into
			// HeightEnd. This is how the vertical skirt strips get their drop.
			vertex.Position.y = vertex.Position.y + Mathf.Lerp(strip.HeightStart, strip.HeightEnd, gradientSubdiv);
			// u is taken in world space rather than mesh space, so the texture stays put on the
			// water while the mesh snaps sideways.
			vertex.TextureCoordinate.x = (offset.x + vertex.Position.x) * 0.07f;
			strip.Vertices[i] = vertex;
		}
	}
}
