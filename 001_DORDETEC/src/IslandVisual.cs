/*
 * Builds and refreshes an island's mesh from its outline polygon. Setting Island subscribes to its
 * change event, and Island_Changed rebuilds materials or geometry depending on the flags.
 * GenerateMesh walks the outline and splits it into runs of surface and steep block edges. Surface
 * runs become a grass strip plus a grass-edge skirt, block runs become a depth strip, and the
 * front face is filled by ear cutting. The static lists are shared scratch buffers, so only one
 * generation can run at a time.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[RequireComponent(typeof(Island))]
[RequireComponent (typeof(MeshFilter))]
[RequireComponent (typeof(MeshRenderer))]
public class IslandVisual : MonoBehaviour
{
	// Two tris to a quad
	static readonly int[] QuadIndices = new int[]{0,1,3,0,3,2};

	#region Mesh gen

	static List<Vector3> vertices = new List<Vector3>();
	static List<Vector2> texCoords  = new List<Vector2>();
	static List<int> blockIndices = new List<int>();
	static List<int> grassIndices = new List<int>();
	static List<int> grassEdgeIndices = new List<int>();
	static List<Vector3> edgeVerts = new List<Vector3>();
	static List<Vector2> tpoints = new List<Vector2>();

	[System.NonSerialized]
	Island island;
	public Island Island
	{ get
		{
			return island;
		}
		set
		{
			// Assigning the same island again does nothing, which avoids subscribing twice.
			if(island == value) return;
			if(island != null)
			{
				island.OnChanged-=Island_Changed;
			}
			island = value;
			if(island != null)
			{
				island.OnChanged += Island_Changed;
			}
		}
	}

	public void OnEnable()
	{
		if(!Application.isPlaying)
		{
            var filter = GetComponent<MeshFilter>();
			// In editor, look for accidental mesh sharing - this happens on prefab duplication in scene
			if (FindObjectsOfType<IslandVisual>().Any(i => i != this && i.GetComponent<MeshFilter>().sharedMesh == filter.sharedMesh))
			{
				// If we get here - this is a duplicate island, destroy the mesh
				filter.sharedMesh = null;
			}
		}
		if(Island == null)
			Island = GetComponent<Island>();
	}

	static List<Vector3> ToVec3List(List<Vector2> verts)
	{
		var nl = new List<Vector3>();
		for (int i = 0; i < verts.Count; i++)
		{
			nl.Add(verts[i]);
		}
		return nl;
	}

	/// <summary>
	/// Turns the points gathered in tpoints into geometry: a surface run becomes a grass strip from
	/// depth -0.5 to 0.5 plus a skirt strip, and any other run becomes a block strip.
	/// </summary>
	static void PushPoints(ref bool wasSurface, bool capBack)
	{
		if (wasSurface)
		{
			var up = ToVec3List(tpoints);
			GenerateStrip(up, new Vector3(0, 0, -0.5f), new Vector3(0, 0, 0.5f), vertices, texCoords, grassIndices);
			// The skirt outline runs from the back (z 0.5) of the first point, along the front (z
			// -0.5) of every point, to the back of the last point, wrapping the front and both
			// ends.
			edgeVerts.Add((Vector3)tpoints[0] + new Vector3(0, 0, 0.5f));
			for (int i = 0; i < tpoints.Count; i++)
			{
				edgeVerts.Add((Vector3)tpoints[i] + new Vector3(0, 0, -0.5f));
			}
			edgeVerts.Add((Vector3)tpoints[tpoints.Count - 1] + new Vector3(0, 0, 0.5f));
			// With capBack, the outline goes on back along the rear, closing the loop.
			if (capBack)
			{
				for (int i = tpoints.Count - 1; i >= 0; i--)
				{
					edgeVerts.Add((Vector3)tpoints[i] + new Vector3(0, 0, 0.5f));
				}
			}
			// The skirt reaches from 0.5 below the outline to 0.01 above it.
			GenerateStrip(edgeVerts, new Vector3(0, -0.5f, 0), new Vector3(0, 0.01f, 0), vertices, texCoords, grassEdgeIndices);
			edgeVerts.Clear();
		}
		else
		{
			GenerateStrip(ToVec3List(tpoints), new Vector3(0, 0, -0.5f), new Vector3(0, 0, 0.5f), vertices, texCoords, blockIndices);
		}
		tpoints.Clear();
	}
	
	public static void GenerateMesh(Mesh mesh, Vector2[] points, BiomeConfig biomeConfig, bool capFront, bool capBack)
	{
		if (points == null) return;

		// Set up more manageable locals
		{
			var asSurface = false;
			for (int i = 0; i < points.Length; i++)
			{
				var start = points[i == points.Length ? 0 : i];
				// The last edge wraps back to points[0], which closes the polygon.
				var end = points[i + 1 == points.Length ? 0 : i + 1];

				// An edge is surface when it runs rightward by more than a fifth of its y change:
				// (0,0)->(1,3) has 1 > 0.6 and counts; (0,0)->(1,6) does not, and no leftward edge
				// does.
				var isSurface = (end.x - start.x > Mathf.Abs(end.y - start.y)*0.2f);
				if (isSurface != asSurface && tpoints.Count > 0)
				{
					// asSurface still holds the previous run's type here, which PushPoints uses to
					// choose the geometry.
					PushPoints(ref asSurface, capBack);
				}
				if (asSurface != isSurface)
				{
					// A new run starts with this edge's start point, so neighbouring runs share
					// that vertex.
					tpoints.Add(start);
				}
				tpoints.Add(end);
				asSurface = isSurface;
			}

			if (tpoints.Count > 0)
			{
				PushPoints(ref asSurface, capBack);
			}

			if (capFront)
			{
				GenerateCapped(points, -0.5f, vertices, texCoords, blockIndices);
			}
			if (capBack)
			{
				GenerateCapped(points, 0.5f, vertices, texCoords, blockIndices, true);
			}
		}

		// Feed into mesh
		if (mesh.vertices == null || !mesh.vertices.SequenceEqual(vertices))
		{
			var normals = new Vector3[vertices.Count];
			// Normals are sums of block-triangle face normals, weighted by area through the
			// unnormalized cross product; grass-only vertices keep a zero normal.
			for (int i = 0; i < blockIndices.Count; i+=3)
			{
				var p0 = vertices[blockIndices[i]];
				var p1 = vertices[blockIndices[i+1]];
				var p2 = vertices[blockIndices[i+2]];
				var n = Vector3.Cross(p1 - p0, p2 - p0);
				for (int j = 0; j < 3; j++)
				{
					normals[blockIndices[i + j]]+=n;
				}
			}

			mesh.Clear();
			mesh.vertices = vertices.ToArray();
			mesh.uv = texCoords.ToArray();

			var colors = new Color[normals.Length];
			
			for (int i = 0; i < colors.Length; i++)
			{
				// Brightness is 1 + 0.5 * normal.y, clamped by Lerp: faces pointing up or sideways
				// are white, faces pointing straight down are 0.5 grey, and zero normals give
				// white.
				colors[i] = Color.Lerp(Color.black, Color.white, 1f + 0.5f*normals[i].normalized.y);
			} 

			mesh.colors = colors;
			// Submesh 0 is block, 1 is grass and 2 is grass edge, in the same order as the
			// materials set in Island_Changed.
			mesh.subMeshCount = 3;
			mesh.SetTriangles(blockIndices.ToArray(), 0);
			mesh.SetTriangles(grassIndices.ToArray(), 1);
			mesh.SetTriangles(grassEdgeIndices.ToArray(), 2);
			mesh.RecalculateBounds();
		}
		// The buffers are cleared even when the upload is skipped, so the next call starts empty.
		vertices.Clear();
		texCoords.Clear();
		blockIndices.Clear();
		grassIndices.Clear();
		grassEdgeIndices.Clear();
		tpoints.Clear();
	}
	private void GenerateMesh()
	{
		if(Island != null)
		{
			Island_Changed(Island, Island.ChangedFlags.All);
		}
	}
	
	private static List<int> _capped_indices = new List<int>();
	/// <summary>
	/// Fills the polygon at the given depth by ear cutting. Each pass picks, among non-reflex
	/// vertices, the one whose triangle with its neighbours has the smallest perimeter, emits that
	/// triangle and removes the vertex, stopping at two left. If every vertex is rejected, vertex 0
	/// is cut.
	/// </summary>
	private static void GenerateCapped(Vector2[] points, float depth, List<Vector3> outVerts, List<Vector2> outUVs, List<int> outIndices, bool flip = false)
	{
		var indexVerts = _capped_indices;

		// Add all points to the mesh
		for (int i = 0; i < points.Length; i++)
		{
			indexVerts.Add(outVerts.Count);
			outVerts.Add(new Vector3(points[i].x, points[i].y, depth));
			// UVs are the raw 2D positions.
			outUVs.Add(points[i]);
		}

		while (indexVerts.Count > 2)
		{
			var minAngleVal = 0f;
			var minAngle = 0;
			// Find the strongly-convex point
			for (int i = 0; i < indexVerts.Count; i++)
			{
				var prev = outVerts[indexVerts[i == 0 ? indexVerts.Count - 1 : i - 1]];
				var cen = outVerts[indexVerts[i]];
				var next = outVerts[indexVerts[i + 1 == indexVerts.Count ? 0 : i + 1]];

				// The score is the inverse of the triangle's perimeter; the small epsilon avoids
				// dividing by zero when points coincide.
				var angle = 1f/(Vector3.Distance(prev, cen) + Vector3.Distance(cen, next) + Vector3.Distance(next, prev) + 0.00001f );
				if(Vector3.Cross(next - cen, prev - cen).z > 0)
					angle = 0;
				if (angle > minAngleVal)
				{
					minAngleVal = angle;
					minAngle = i;
				}
			}
			// Cut a triangle around this differences
			outIndices.Add(indexVerts[minAngle == 0 ? indexVerts.Count - 1 : minAngle - 1]);
			// flip reverses the winding so the back cap faces the other way.
			if (!flip)
			{
				outIndices.Add(indexVerts[minAngle]);
				outIndices.Add(indexVerts[minAngle == indexVerts.Count - 1 ? 0 : minAngle + 1]);
			}
			else
			{
				outIndices.Add(indexVerts[minAngle == indexVerts.Count - 1 ? 0 : minAngle + 1]);
				outIndices.Add(indexVerts[minAngle]);
			}
			// Remove it
			indexVerts.RemoveAt(minAngle);
		}
		// Done!
		indexVerts.Clear();
	}
	
	/// <summary>
	/// Turns a polyline into a ribbon: each point gives two vertices offset by offset1 and offset2,
	/// u is the distance along the line and v is 0 or 1, and each point after the first adds a
	/// quad; three points give six vertices and two quads.
	/// </summary>
	private static void GenerateStrip(List<Vector3> points, Vector3 offset1, Vector3 offset2, List<Vector3> outVerts, List<Vector2> outUVs, List<int> outIndices)
	{
		float offsetU = 0;
		for (int i = 0; i < points.Count; i++)
		{
			var pnt = points[i];
			if (i > 0)
			{
				offsetU += Vector3.Distance(points[i - 1], pnt);
			}
			for (int j = 0; j < 2; j++)
			{
				outVerts.Add(pnt + (j == 0 ? offset1 : offset2));
				outUVs.Add(new Vector2(offsetU, j));
			}
			if (i > 0)
			{
				// The previous point's two vertices and this point's two are the last four added.
				var baseIndex = outVerts.Count - 4;
				// Add a quad
				for (int j = 0; j < QuadIndices.Length; j++)
				{
					outIndices.Add(baseIndex + QuadIndices[j]);
				}
			}
		}
	}

	#endregion

	#region Visuals
	private void Island_Changed(Island island, Island.ChangedFlags flags)
	{
		Mesh mesh = null;
		var filter = this.RequireComponent<MeshFilter>();
		var renderer = this.RequireComponent<MeshRenderer>();

		// In play mode the MeshFilter's own mesh instance is edited; in the editor the shared mesh
		// is edited directly.
		if (Application.isPlaying)
		{
			if (filter.mesh == null)
			{
				filter.mesh = new Mesh();
			}
			mesh = filter.mesh;
		}
		else
		{
			if (filter.sharedMesh == null)
			{
				filter.sharedMesh = new Mesh();
			}
			mesh = filter.sharedMesh;
		}

		var mats = renderer.sharedMaterials;
		// Materials are reassigned when the biome changes or when none are set.
		if (flags.HasFlag(Island.ChangedFlags.Biome) || mats == null || mats.Length == 0)
		{
			renderer.materials = new[] { island.Biome.BlockMaterial, island.Biome.GrassMaterial, island.Biome.GrassEdgeMaterial };
		}

		if (flags.HasFlag(Island.ChangedFlags.Shape) || mesh.vertexCount <= 0)
		{
			// Edit the mesh.
			GenerateMesh(mesh, island.Points, island.Biome, true, false);
		}
	}

	/// <summary>
	/// Runs the same refresh as a change event, for callers outside that event.
	/// </summary>
	public void ForceRefresh(Island island, Island.ChangedFlags flags)

	{
		Island_Changed(island, flags);
	}
	#endregion
}
