/*
 * Builds and keeps up a ring-shaped ripple mesh wherever an island's outline crosses the water
 * surface. OnEnable finds the parent Island, subscribes to its change event and builds the mesh
 * once. Later rebuilds happen only when the island reports a shape change. Invalidate finds the
 * waterline crossings, pairs them into spans and emits three layered rings per span into the
 * shared MeshFilter mesh. LateUpdate keeps the object at water height every frame.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent (typeof(MeshRenderer))]
[RequireComponent (typeof(MeshFilter))]
public class IslandRipples : MonoBehaviour {

	Island island;

	MeshFilter filter;
	
	/// <summary>
	/// Twelve outline directions around a unit square with clipped corners. Each consecutive pair
	/// of entries defines one edge of the ripple ring.
	/// </summary>
	static readonly Vector2[] Corners = {
		new Vector2(-0.7f, -0.7f),
		new Vector2(-1, -0.1f), new Vector2(-1, 0.1f),
		new Vector2(-0.7f, 0.7f),
		new Vector2(-0.1f, 1), new Vector2(0.1f, 1),
		new Vector2(0.7f, 0.7f),
		new Vector2(1, 0.1f), new Vector2(1, -0.1f),
		new Vector2(0.7f, -0.7f),
		new Vector2(0.1f, -1), new Vector2(-0.1f, -1)
	};
	
	/// <summary>
	/// Two triangles covering the quad between vertex pairs m, m+1 and m+2, m+3.
	/// </summary>
	static readonly int[] QuadIndices = {
		0, 1, 3,
		0, 3, 2
	};
	
	public void OnEnable () {
		island = this.GetComponentInParents<Island>();
		if (island != null) {
			island.OnChanged += Island_Changed;
			Invalidate();
		}
	}
	
	public void OnDisable () {
		// Unsubscribing here stops a disabled ripple from rebuilding on later island changes.
		if (island != null)
			island.OnChanged -= Island_Changed;
		this.island = null;
	}
	
	void Island_Changed (Island island, Island.ChangedFlags flags) {
		if (flags.HasFlag(Island.ChangedFlags.Shape))
			Invalidate();
	}
	
	public void LateUpdate () {
		// force matching water
		var position = transform.position;
		// The world y is pinned every frame, so the mesh stays on the water even as the island
		// moves vertically.
		position.y = Water.WaterHeight;
		transform.position = position;
	}
	
	[ContextMenu("Update Visual")]
	void Invalidate() {
		if (filter == null)
			filter = GetComponent<MeshFilter>();
		if (filter.mesh == null)
			filter.mesh = new Mesh();
		var mesh = filter.mesh;

		// Rotates the scan to start at the first point above zero, so a crossing is not split
		// across the wrap. If no point qualifies, offset equals Length and the modulo makes it a
		// plain scan.
		int offset = 0;
		for (; offset < island.Points.Length; offset++) {
			if (island.Points[offset].y > 0)
				break;
		}
		
		// The water height expressed in the island's local y, so crossings can be compared against
		// raw Points.
		var lowY = Water.WaterHeight - island.Position.y;
		
		var penetrations = new List<Vector3>();
		for (int i = 0; i < island.Points.Length; i++) {
			var _currentIndex = (i + offset) % island.Points.Length;
			var _currentPoint = island.Points[_currentIndex];
			var _nextPoint = island.Points[(_currentIndex + 1) % island.Points.Length];
			// A segment crosses only when its ends lie on opposite sides. Example: ys of -1 and 3
			// with lowY 0 give progress 0.25.
			if ((_currentPoint.y > lowY) != (_nextPoint.y > lowY)) {
				float progress = (lowY - _currentPoint.y) / (_nextPoint.y - _currentPoint.y);
				if (progress < 0 || progress > 1) {
					Debug.LogError("Lerp out of bounds " + progress);
				}
				penetrations.Add(Vector3.Lerp(_currentPoint, _nextPoint, progress));
			}
		}
		
		// Rotates the list until the first crossing's x is not left of the last one, which fixes
		// where the start/end pairing begins.
		while (penetrations.Count > 0 && penetrations[0].x < penetrations[penetrations.Count - 1].x) {
			penetrations.Add(penetrations[0]);
			penetrations.RemoveAt(0);
		}
		
		// Spans are consecutive pairs, so an odd count returns and leaves the previous mesh
		// untouched.
		if (penetrations.Count % 2 != 0) {
			Debug.LogError("Found an uneven number of penetrations! This is an error, tell Sam. Found: " + penetrations.Count);
			return;
		}
		
		var vertices = new List<Vector3>();
		var uvs = new List<Vector2>();
		var normals = new List<Vector3>();
		var indices = new List<int>();
		const int max = 3;
		for (int layer = 0; layer < max; layer++) {
			for (int i = 0; i < penetrations.Count; i += 2) {
				var p1 = penetrations[i];
				var p2 = penetrations[i + 1];
				
				var vertsStart = vertices.Count;
				var texPos = 0f;
				for (int j = 0; j < Corners.Length; j++) {
					var c1 = Corners[(j + Corners.Length - 1) % Corners.Length];
					var c2 = Corners[j];
					var v1 = new Vector3(c1.x, 0, c1.y);
					// v1/v2 are unit outline points, and v3/v4 are the matching points on a
					// rectangle spanning the two crossings in x and ±0.5 in z.
					var v3 = new Vector3(c1.x < 0 ? p2.x : p1.x, 0, c1.y < 0 ? -0.5f : 0.5f);
					var v2 = new Vector3(c2.x, 0, c2.y);
					var v4 = new Vector3(c2.x < 0 ? p2.x : p1.x, 0, c2.y < 0 ? -0.5f : 0.5f);
					
					float _distance = Vector3.Distance(v3 + v1 * 0.25f, v4 + v2 * 0.25f);
					// The int cast happens before the division: a distance of 5.7 gives 5/2+1 = 3
					// subdivisions.
					int _steps = (int)_distance / 2 + 1;
					for (int k = 0; k < _steps; k++) {
						var _c1 = Vector3.Lerp(v3, v4, (k + 1f) / _steps);
						var _c2 = Vector3.Lerp(v1, v2, (k + 1f) / _steps);
						texPos += Mathf.Sign(c2.x) * _distance / _steps;
						// Each step adds an inner vertex nudged vertically and an outer vertex
						// pushed 0.4 along the outline direction.
						vertices.Add(_c1 + new Vector3(0, _c2.z * -0.1f));
						vertices.Add(_c1 + new Vector3(0, _c2.z * 0.1f) + _c2 * 0.4f);
						
						uvs.Add(new Vector2(texPos * 0.2f + layer * 0.3f, 0));
						uvs.Add(new Vector2(texPos * 0.2f + layer * 0.3f, 1));

						// The normal channel carries the outline direction plus the layer index in
						// y (0, 1/3, 2/3) rather than a true normal.
						_c2.y = layer / 3f;
						
						normals.Add(_c2);
						normals.Add(_c2);
					}
					v3 = v4;
					v1 = v2;
				}
				
				var vertCount = vertices.Count - vertsStart;
				for (int m = 0; m < vertCount; m += 2) {
					for (int j = 0; j < QuadIndices.Length; j++) {
						// The modulo wraps the final quad back onto the first pair, closing the
						// ring.
						indices.Add(vertsStart + (m + QuadIndices[j]) % vertCount);
					}
				}
			}
		}

		mesh.Clear();
		mesh.vertices = vertices.ToArray();
		mesh.normals = normals.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.triangles = indices.ToArray();

	}
	
}
