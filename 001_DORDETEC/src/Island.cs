using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[ExecuteInEditMode]
public class Island : MonoBehaviour {
	public BiomeConfig Biome;
	public Vector2[] Points;
	public Action<Island,ChangedFlags> OnChanged;
	public PathingNode[] Pathing;
	public bool IsPermanent;
	[NonSerialized] private Obstacle[] obstacles;
	public BaseTutorial Tutorial;

	#region Enums

	/// <summary>
	/// Bit flags tested with HasFlag; All sets every bit, so it passes any single-flag check.
	/// </summary>
	public enum ChangedFlags {
		None = 0,
		Shape = 1<<0,
		Biome = 1<<1,

		All = 255,
	}


	#endregion

	#region Quick Properties

	public Vector2 Position {
		get { return transform.position.XY();  }
		set { transform.position = new Vector3(value.x, value.y, 0f); }
	}

	public Rect Bounds { get; private set; }

	public float LeftX  => Position.x + Bounds.xMin;
	public float RightX => Position.x + Bounds.xMax;

	public Obstacle[] Obstacles {
		get {
			// Filled once on first read and never cleared, so obstacles added to the children
			// afterwards are not seen.
			if( obstacles == null ) {
				obstacles = GetComponentsInChildren<Obstacle>();
			}
			return obstacles;
		}
	}
	#endregion

	#region MonoBehaviour Implementation

	public void OnEnable() {
		UpdateBounds();
	}

	public void RecycleDecorations() {
		foreach( var i in Obstacles ) {
			if( i == null ) { continue; }
			DORDETEC.ManagedPool.Destroy(i.gameObject);
		}
	}

	#endregion

	#region Geometry

	public Vector2 GetWorldPosition(int id, float lerp) {
		return transform.TransformPoint( GetPosition(id,lerp) );
	}

	public Vector2 GetWorldNormal(int id) {
		return transform.TransformDirection( GetNormal(id) );
	}

	public Vector2 GetWorldGradient(int id) {
		return transform.TransformDirection( GetGradient(id) );
	}

	public Vector2 GetPosition(int id, float lerp) {
		var pt0 = Points[id];
		// Segment id runs from Points[id] to the next point, with the last point joining back to
		// the first; id must be 0..Length-1.
		var pt1 = Points[ id+1 == Points.Length ? 0 : id+1 ];

		return Vector2.Lerp( pt0, pt1, lerp );
	}

	public Vector2 GetNormal(int id) {
		var pt0 = Points[id];
		var pt1 = Points[ id+1 == Points.Length ? 0 : id+1 ];

		// This is the edge rotated 90 degrees anticlockwise: edge (1,0) gives normal (0,1).
		return new Vector2(pt0.y - pt1.y, pt1.x - pt0.x).Normalized();
	}
	/// <summary>
	/// Get the unnormalized gradient of the segment starting at the given ID.
	/// </summary>
	public Vector2 GetGradient(int id) {
		var pt0 = Points[id];
		var pt1 = Points[ id+1 == Points.Length ? 0 : id+1 ];

		return pt1-pt0;
	}

	/// <summary>
	/// Get the point at the given ID, wrapping around once past either end.
	/// </summary>
	public Vector2 GetPoint(int id) {
		// Wraps only once, so id must lie in [-Length, 2*Length).
		if( id < 0 ) { id += Points.Length; }
		if( id >= Points.Length ) { id -= Points.Length; }
		return Points[id];
	}

	public Vector2 GetNearestSurfacePoint( Vector2 from ) {
		return GetNearestSurfacePoint(from, out _, out _);
	}

	/// <summary>
	/// The first pass picks the nearest vertex with lerp 0. The second pass replaces it with a
	/// point inside an edge when that is closer. Points must not be empty.
	/// </summary>
	public Vector2 GetNearestSurfacePoint(Vector2 from, out int id, out float lerp) {
		id = -1;
		lerp = 0f;
		var best = Points[0].ToVector2();
		var bestDist = float.MaxValue;
		// Finding the nearest point.
		for( int i = 0; i < Points.Length; i++ ) {
			var sqMag = Vector2.SqrMagnitude(Points[i].ToVector2() - from);
			if( sqMag < bestDist ) {
				best = Points[i].ToVector2();
				bestDist = sqMag;
				id = i;
			}
		}
		// Clamping to edges.
		for( int i = 0; i < Points.Length; i++ ) {
			var pt0 = Points[i];
			var pt1 = Points[ i+1 == Points.Length ? 0 : i+1 ];
			var AB  = pt1 - pt0;
			var AP  = from - pt0;
			var H   = Vector2.Dot( AB, AP ) / AB.LengthSquared();
			// Endpoints are left to the vertex pass, so only strictly interior projections count.
			if( H <= 0f || H >= 1f ) { continue; }

			var nearest = pt0 + (pt1 - pt0) * H;
			var Lsq     = Vector2.SqrMagnitude( nearest - from );
			if( Lsq < bestDist ) {
				best    = nearest;
				bestDist= Lsq;
				id      = i;
				lerp    = H;
			}
		}

		return best;
	}
	/// <summary>
	/// Get the point closest to the given point for a line aligned to Y, given a horizontal position.
	/// </summary>
	public Vector2 GetNearestSurfacePointY(Vector2 from, out int id, out float lerp) {
		id = -1;
		lerp = 0f;
		var best = Points[0].ToVector2();
		var bestDist = float.MaxValue;
		// Clamping to edges.
		for( int i = 0; i < Points.Length; i++ ) {
			var pt0 = Points[i].ToVector2();
			var pt1 = Points[ i+1 == Points.Length ? 0 : i+1 ].ToVector2();
			// Skips edges that do not straddle from.x. Vertical edges compare equal on both ends,
			// which also keeps the division below from dividing by zero.
			if( pt0.x < from.x == pt1.x < from.x ) { continue; }

			// Example: pt0.x=2, pt1.x=6, from.x=3 gives h=0.25.
			float h   = (from.x - pt0.x) / (pt1.x - pt0.x);
			float yAt = Mathf.Lerp( pt0.y, pt1.y, h );
			float yd  = Mathf.Abs( from.y - yAt );

			// Picks by vertical distance only. When no edge spans from.x, id stays -1 and
			// Points[0] is returned.
			if( yd < bestDist ) {
				best    = Vector2.Lerp( pt0, pt1, h );
				bestDist= yd;
				id      = i;
				lerp    = h;
			}
		}

		return best;
	}

	[ContextMenu("Notify Changed")]
	public void NotifyChanged(ChangedFlags flags = ChangedFlags.All) {
		// Bounds are only recomputed for Shape; All includes it.
		if( flags.HasFlag(ChangedFlags.Shape) ) {
			UpdateBounds();
		}
		if( OnChanged != null ) {
			OnChanged(this, flags);
		}
	}

	/// <summary>
	/// With no points, the rect runs from float.MaxValue down to float.MinValue.
	/// </summary>
	private void UpdateBounds() {
		Vector2 min = new Vector2(float.MaxValue, float.MaxValue),
					max = new Vector2(float.MinValue, float.MinValue);
		for( int i = 0; i < Points.Length; i++ ) {
			var pt = Points[i];
			min.x = Mathf.Min( pt.x, min.x );
			max.x = Mathf.Max( pt.x, max.x );
			min.y = Mathf.Min( pt.y, min.y );
			max.y = Mathf.Max( pt.y, max.y );
		}
		// Bounds are in point space; LeftX and RightX add only Position, so transform scale and
		// rotation are not applied to them.
		Bounds = Rect.MinMaxRect( min.x, min.y, max.x, max.y );
	}

	/// <summary>
	/// relFrom and relDir are in island-local space. The result is the fraction of relDir travelled
	/// before contact, or 1 with no hit.
	/// </summary>
	public float RayCast(Vector3 relFrom, Vector3 relDir, float radius, out Vector2 nrm) {
		return IntersectPolygon(relFrom,relDir, radius, out nrm, Points);
	}

	/// <summary>
	/// Find the normalized distance along the ray at which a circle of the given radius hits the polygon.
	/// </summary>
	private float IntersectPolygon(Vector2 from, Vector2 dir, float radius, out Vector2 hitNormal, params Vector2[] points) {
		// Converting the direction to a unit vector and storing its original length.
		float srcLen = dir.Length();
		// max starts at the full ray length, so the method returns 1 when nothing is hit.
		float max = srcLen;
		dir /= max;
		hitNormal = Vector2.zero;
		// Projected from FROM towards MAX, check if it intersects each plane forming each edge.
		for( int i = 0; i < points.Length; i++ ) {
			// Get the plane constant, and check if we're heading towards or away from it.
			var pt0 = points[i];
			var pt1 = points[ (i+1) % points.Length ];
			var edge = pt1-pt0;
			if( edge.LengthSquared() < float.Epsilon ) { continue; }
			// The outward normal of the edge.
			var nrm = new Vector2( -edge.y, edge.x ).normalized;
			var dot = Vector2.Dot(dir,nrm);
			// It's going the same direction, no chance of intersection.
			if( dot >= 0f ) { continue; }

			// Inset both the point and the plane constant by the circle's radius.
			var pos   = from - pt0;
			var constant  = radius;
			// Finding the intersection with the offset plane.
			var mag = IntersectPlane(pos, nrm, constant, dir);
			// Only continue if it's within the circle or line segment's distances.
			if( mag > -radius && mag < max ) {
				var hit = from + (dir*mag);
				var H = Vector2.Dot( hit-pt0, edge ) / edge.LengthSquared();
				// An intersection of infinitely long planes is only valid if it is between the two line segments.
				if( H >= 0f && H <= 1f ) {
					max = mag;
					hitNormal = (nrm).Normalized();
				}
			}
			// Circle-and-point.
			if( radius > 0f ) {
				// Rounds the corners. Each vertex is tested once, as pt0 of its own edge.
				var h = IntersectCircle( pt0-from, radius, dir );
				if( h > 0f && h < max ) {
					max = h;
					// The contact point lies exactly radius from pt0, so this is already unit
					// length.
					hitNormal = ((from + (dir*h)) - pt0) / radius;
				}
			}
		}
		// Returning the max distance projected unto the vector.
		return max / srcLen;
	}
	/// <summary>
	/// Find the distance along the specified ray at which it will collide with the given constant.
	/// <see href="https://en.wikipedia.org/wiki/Line%E2%80%93plane_intersection#Algebraic_form"/>.
	/// </summary>
	/// <param name="pos">The position within the plane of the ray.</param>
	/// <param name="nrm">The normal of the plane, anti-clockwise.</param>
	/// <param name="constant">The adjusted plane constant.</param>
	/// <param name="dir">The displacement of the ray.</param>
	/// <returns>The distance.</returns>
	private float IntersectPlane(Vector2 pos, Vector2 nrm, float constant, Vector2 dir) {
		// The caller only gets here with Dot(dir, nrm) < 0, so the divisor is never zero.
		return (constant - Vector2.Dot(pos, nrm)) / Vector2.Dot(dir, nrm);
	}

	private float IntersectCircle(Vector2 circlePos, float circleRadius, Vector2 dirN) {
		// Returns the distance along dirN to first contact with the circle, or NaN on a miss. NaN
		// fails the caller's h > 0 test. Example: circlePos (0,5), dirN (0,1), radius 1 gives px 0
		// and a result of 5 - 1 = 4.
		var dirN_ccw = new Vector2(dirN.y,-dirN.x).normalized;
		var px       = Vector2.Dot( dirN_ccw, circlePos );
		// Point is too far away.
		if( px > circleRadius ) {
			return float.NaN;
		}
		// Offset by circle vs line 
		return Vector2.Dot(circlePos, dirN) - circleRadius * (float)Math.Sin( Math.Acos( px / circleRadius ) );
	}

	#endregion

	#region Debug

	protected void OnDrawGizmos() {
		if( Pathing != null ) {
			Vector2 mod = new Vector2(0f,.5f);
			for( int i = 0; i < Pathing.Length; i++ ) {
				var node = Pathing[i];
				if( node.Next == null ) { continue; }
				Gizmos.color = (node.Transition == default(PathingNode.Transitions) ? Color.green : Color.red );
				Gizmos.matrix = Matrix4x4.identity;
				Gizmos.DrawLine( node.Position + mod, node.Next.Position + mod );
			}
		}
	}

	#endregion
}
