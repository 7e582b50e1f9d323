/*
 * Keeps the list of islands under this object and removes non-permanent ones once they fall behind
 * a moving frontier. It also answers horizontal range queries and circle ray casts against them.
 * BeginRound clears out the previous round's non-permanent islands and sets the frontier, Update
 * culls each frame while a frontier is set, and EndRound stops culling. Query results come back as
 * pooled IslandBin lists that callers hand back by disposing them.
 */
using System.Collections.Generic;
using System.Linq;
using Debug = UnityEngine.Debug;
using System;
using System.Runtime.ExceptionServices;
using UnityEngine;

/// <summary>
/// A reusable result list tied to one collection; disposing it clears it and returns it to that
/// collection's pool, so query results belong in a using block.
/// </summary>
public class IslandBin : List<Island>, IDisposable {
	public readonly IslandCollection Collection;

	public IslandBin(IslandCollection collection) {
		this.Collection = collection;
	}

	public void Dispose() {
		Collection.Recycle(this);
	}
}

public class IslandCollection : MonoBehaviour {
	public List<Island> Islands = new List<Island>();
	/// <summary>
	/// If provided, this object will determine when old islands need to be removed.
	/// </summary>
	public Transform UnloadFrontier;
	public float UnloadDistance;
	private readonly List<IslandBin> binPool = new List<IslandBin>();

	public int Count => Islands.Count;

	public Island this[int i] {
		get { return Islands[i]; }
		set { Islands[i] = value; }
	}

	#region MonoBehaviour Implementation

	/// <summary>
	/// Except keeps islands already assigned in the inspector from being listed twice.
	/// </summary>
	protected void Awake() {
		// Add any not-yet-added islands.
		Islands.AddRange( GetComponentsInChildren<Island>().Except(Islands) );
	}

	public void BeginRound(Transform unloadFrontier) {
		UnloadFrontier = unloadFrontier;
		// Removing any non-statics.
		for( int i = 0; i < Islands.Count; i++ ) {
			var isle = Islands[i];
			if( isle.IsPermanent ) { continue; }

			isle.RecycleDecorations();
			Destroy(isle.gameObject);
			// Decrementing i after RemoveAt makes the next iteration look at the element that slid
			// into the freed slot.
			Islands.RemoveAt(i--);
		}
	}

	public void EndRound() {
		UnloadFrontier = null;
	}

	protected void Update() {
		if( UnloadFrontier != null ) {
			// Islands whose right edge lies left of this line get culled; a frontier at x=100 with
			// UnloadDistance 20 removes islands with RightX below 80.
			var X = UnloadFrontier.transform.position.x - UnloadDistance;
			for( int i = 0; i < Islands.Count; i++ ) {
				var isle = Islands[i];
				if( isle.IsPermanent ) { continue; }

				if( isle.RightX < X ) {
					Islands.RemoveAt(i--);
					isle.RecycleDecorations();
					Destroy( isle.gameObject );
				}
			}
		}
	}

	#endregion

	#region List Behaviour

	public void Add(Island island) {
		Islands.Add(island);
		island.transform.parent = transform;
	}

	public void Remove(Island island) {
		Islands.Remove(island);
	}

	/// <summary>
	/// Both ends are inclusive, so an x exactly on an island's edge still matches it.
	/// </summary>
	public IslandBin FindChunksAt(float x) {
		var result = CreateBin();
		for( int i = 0; i < Islands.Count; i++ ) {
			var chunk = Islands[i];

			if( x >= chunk.LeftX && x <= chunk.RightX ) {
				result.Add(chunk);
			}
		}
		return result;
	}

	public IslandBin FindChunksInRange(float xLower, float xUpper) {
		var result = CreateBin();
		for( int i = 0; i < Islands.Count; i++ ) {
			var chunk = Islands[i];

			// Strict comparisons: an island that only touches the range at one edge is not
			// included.
			if( chunk.LeftX < xUpper && chunk.RightX > xLower ) {
				result.Add(chunk);
			}
		}
		return result;
	}

	/// <summary>
	/// Takes the most recently recycled bin when one exists, otherwise allocates a new one bound to
	/// this collection.
	/// </summary>
	private IslandBin CreateBin() {
		IslandBin result;
		if( binPool.Count > 0 ) {
			result = binPool[ binPool.Count - 1 ];
			binPool.RemoveAt(binPool.Count - 1);
		} else {
			result = new IslandBin(this);
		}
		return result;
	}

	public void Recycle(IslandBin result) {
		result.Clear();
		binPool.Add(result);
	}

	#endregion

	/// <summary>
	/// Returns the hit as a fraction of delta, with 1 meaning nothing was hit, and keeps the
	/// smallest fraction over all candidate islands. The search span is widened by the radius:
	/// from.x=10, delta.x=-4, radius=1 gives left=5, right=11.
	/// </summary>
	public float RayCast(Vector2 from, Vector2 delta, float radius, out Island hitChunk, out Vector2 hitNormal) {
		float min = 1f;
		hitChunk = null;
		hitNormal = Vector2.zero;
		var left = Math.Min(from.x, from.x+delta.x)-radius;
		var right = Math.Max(from.x, from.x+delta.x)+radius;
		using( var next = FindChunksInRange( left, right ) ) {
			for( int i = 0; i < next.Count; i++ ) {
				var chunk = next[i];
				Vector2 nrm;
				// The start point and direction are moved into the island's local space before it
				// is tested against the island's points.
				var krap = chunk.RayCast( chunk.transform.InverseTransformPoint(from), chunk.transform.InverseTransformDirection(delta), radius, out nrm );
				if( krap < min ) { hitChunk = chunk; min = krap; hitNormal = nrm; }
			}
		}
		return min;
	}
}
