/*
 * Builds a flat shadow that follows the ground outline of nearby islands under a moving object.
 * Awake creates StripCount quads. In each LateUpdate where quality is high and the object has
 * moved, the edges of island polygons within Radius of its x are clipped into a list of hit
 * points. NaN pairs in that list mark breaks. Consecutive pairs of real points are then written
 * into the quads' vertices and UVs. Steep edges break the outline so the shadow does not climb
 * walls.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class BlobShadow : MonoBehaviour
{
	public const int StripCount = 3;

	/// <summary>
	/// Two triangles over four vertices stored in (j,k) order (0,0),(0,1),(1,0),(1,1), so a
	/// vertex's index in its quad is j*2+k.
	/// </summary>
	public static readonly int[] QuadIndices = new int[]{0,1,3,0,3,2};

	MeshFilter filter;
	MeshRenderer renderer;
	public float Radius = 0.5f;
	public float NoShadowGradient = 0.9f;
    public QualityManager QualityManager;
    public IslandCollection IslandCollection;

	#region Unity lifecycle
	public void Awake()
	{
		if(QualityManager == null)
			QualityManager = FindObjectOfType<QualityManager>();
		
		filter = GetComponent<MeshFilter>();
		renderer = GetComponent<MeshRenderer>();
		
		if (IslandCollection == null) {
			IslandCollection = FindObjectOfType<IslandCollection> ();
		}
		var mesh = new Mesh();
		var verts = new List<Vector3>();
		var indices = new List<int>();
		for (int i = 0; i < StripCount; i++)
		{
			for (int k = 0; k < QuadIndices.Length; k++)
			{
				indices.Add(verts.Count + QuadIndices[k]);
			}
			for (int j = 0; j < 2; j++)
			{
				for (int k = 0; k < 2; k++)
				{
					// Spreads the strips evenly across Radius until the first move overwrites
					// them; with Radius 0.5 and 3 strips, strip 0 spans x -0.25 to about -0.083.
					verts.Add(new Vector3(Radius * (-0.5f + 1f * (i + j) / StripCount), 0, -0.5f + k));
				}
			}
		}

		// Marked dynamic because LateUpdate rewrites vertices whenever the object moves.
		mesh.MarkDynamic();
		mesh.vertices = verts.ToArray();
		mesh.uv = new Vector2[verts.Count];
		mesh.triangles = indices.ToArray();
		filter.mesh = mesh;
	}

	public void OnDestroy()
	{
		Destroy(filter.mesh);
	}

	Vector3 oldPos;

    private List<Vector2> _hits = new List<Vector2>();
	public void LateUpdate()
	{
        if (QualityManager != null && !QualityManager.HighQuality) {
            renderer.enabled = false;
            return;
        }
        renderer.enabled = true;
        var pos = transform.position;
		// The shadow is rebuilt only on movement; because oldPos starts at zero, an object that
		// starts exactly at the origin keeps its initial quads until it moves.
		if (oldPos == pos)
		{
			return;
		}
		oldPos = pos;

		var mesh = filter.mesh;


		var startX = pos.x - Radius;
		var endX = pos.x + Radius;
		// The range result is disposed at the end of the using block, so it must not be kept
		// beyond it.
		using (var islands = IslandCollection.FindChunksInRange (startX, endX)) {

			var hits = _hits;
			for (int i = 0; i < islands.Count; i++) {
				var island = islands [i];
				// A NaN pair between islands stops any strip from joining one island's end to the
				// next island's start; it is added only if the list does not already end in one.
				if (hits.Count > 0) {
					if (!float.IsNaN (hits [hits.Count - 1].x)) {
						hits.Add (new Vector2 (float.NaN, float.NaN));
					}
				}
				for (int j = 0; j < island.Points.Length; j++) {
					var start = island.Points [j] + island.Position;
					var end = island.Points [(j + 1) % island.Points.Length] + island.Position;
					// test for intersection with planes
					// clamp to implied planes
					if (start.x < startX && end.x > startX) {
						var thru = (startX - start.x) / (end.x - start.x);
						hits.Add (Vector2.Lerp (start, end, thru));
					}

					if (start.x >= startX && start.x < endX) {
						hits.Add (start);
					}

					if (start.x < endX && end.x >= endX) {
						var thru = (endX - start.x) / (end.x - start.x);
						hits.Add (Vector2.Lerp (start, end, thru));
					}

					var toSeg = end - start;
					// An edge counts as steep when its x run is at most NoShadowGradient times its
					// y run; with 0.9, a 45-degree edge breaks the line. The break comes after
					// that edge's own points.
					if (Mathf.Abs (toSeg.x) <= NoShadowGradient * Mathf.Abs (toSeg.y)) {
						// This surface is facing through, so we break the line
						if (hits.Count > 0) {
							if (!float.IsNaN (hits [hits.Count - 1].x)) {
								hits.Add (new Vector2 (float.NaN, float.NaN));
							}
						}
						continue;
					}
				}
			}

			var newVerts = mesh.vertices;
			var newUvs = mesh.uv;
			var nextPoint = 0;
			for (int i = 0; i < StripCount; i++) {
				// Moves forward until hits[nextPoint] and hits[nextPoint+1] are both real points,
				// so each strip covers one unbroken segment.
				while (nextPoint + 1 < hits.Count && (float.IsNaN (hits [nextPoint].x) || float.IsNaN (hits [nextPoint + 1].x))) {
					nextPoint++;
				}
				for (int j = 0; j < 2; j++) {
					for (int k = 0; k < 2; k++) {
						var vertIndex = i * 4 + j * 2 + k;
						// Project u,v,w - u,v is the staggered grid, and 
						// we assume the the triangles are in a fixed connection order
						// Then we lock w at something less than 1 and greater than 0, or use a geometric shader

						Vector2 pnt = nextPoint + 1 < hits.Count ? hits [nextPoint + j] : new Vector2 (0, 0);
						if (float.IsNaN (pnt.x)) {
							Debug.LogError ("These should be filtered out above! Wasting precious strips otherwise");
						}
						var vert = newVerts [vertIndex];
						// Vertices are world points minus pos; y is raised by 0.001 so the shadow
						// sits above the ground.
						vert.x = pnt.x - pos.x;
						vert.y = pnt.y - pos.y + 0.001f;
						vert.z = k - pos.z - 0.5f;
						newVerts [vertIndex] = vert;
						var uv = newUvs [vertIndex];
						// u runs from 0 to 1 across the range; a point at pos.x gives 0.5.
						uv.x = (pnt.x - startX) / (endX - startX);
						uv.y = k - pos.z;
						newUvs [vertIndex] = uv;
					}
				}
				// Each strip moves on by one point, so neighbouring strips share an end point
				// along a continuous segment.
				nextPoint++;
			}
			mesh.vertices = newVerts;
			mesh.uv = newUvs;
			// The list is reused from frame to frame instead of being reallocated.
			hits.Clear ();
		}
	}
	#endregion
}
