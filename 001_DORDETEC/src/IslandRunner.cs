using UnityEngine;

[System.Serializable]
public class IslandRunner {
	/// <summary>
	/// IsFlat holds when |x| &gt; 0.3|y|: gradient (1,3) gives 1 &gt; 0.9, flat; gradient (1,4)
	/// gives 1 &gt; 1.2, a wall.
	/// </summary>
	public const float CliffGradient = .3f;

	public Island Island;
	public int PointId;
	public float Lerp;
	public bool EnableMargins;
	public float Radius;

	public System.Action<IslandRunner, Vector2> OnSegment;

	#region Construction

	public IslandRunner(Island island) : this(island,0f) { }
	public IslandRunner(Island island, float radius) {
		Island = island;
		Radius = radius;
	}

	#endregion

	#region Quick Properties

	public Vector2 Position {
		// Raised by Radius along world Y, not along the surface normal.
		get { return SurfacePosition + new Vector2(0f,Radius); }
	}
	public Vector2 SurfacePosition {
		get { return Island.GetWorldPosition(PointId, Lerp); }
	}
	public Vector2 Normal {
		get { return Island.GetWorldNormal(PointId); }
	}
	public Vector2 Gradient {
		get { return Island.GetWorldGradient(PointId); }
	}

	#endregion

	#region Positioning

	public bool SetPosition(Vector2 pos) {
		Island.GetNearestSurfacePoint( Island.transform.InverseTransformPoint(pos), out PointId, out Lerp );
		// False only when PointId is left at -1, which SetPositionY does when no edge spans pos.x.
		return PointId >= 0;
	}

	public bool SetPositionY(Vector2 pos) {
		Island.GetNearestSurfacePointY( Island.transform.InverseTransformPoint(pos), out PointId, out Lerp );
		return PointId >= 0;
	}

	#endregion

	#region Motion

	/// <summary>
	/// Move along the current segment by the specified amount on the X-axis, stepping to an adjacent segment at its ends.
	/// Returns the part of the amount that was not travelled.
	/// </summary>
	public float ProgressX(float amount) {
		// Infinite amounts are set to an arbitrarily high number. This lets an agent enter a flying state where there's no restrictions on travel along the X-axis.
		if( float.IsInfinity(amount) ) { amount = Mathf.Sign(amount) * 100000000f; }
		// Finding the LERP time of the new amount along the X-axis.
		int prevID = PointId;
		var pt0 = Island.GetPoint(PointId);
		var pt1 = Island.GetPoint(PointId+1);
		var d = pt1.x-pt0.x;
		// s is the change in lerp. Example: pt0.x=0, pt1.x=4, Lerp 0.5, amount 3 gives s 0.75 and
		// t clamped to 1. That leaves 3 - 0.5*4 = 1 to return, and the runner moves to the next
		// segment at Lerp 0.
		var s = Mathf.Abs(d) < float.Epsilon ? Mathf.Sign(amount) : amount / d;
		var t = Mathf.Clamp01( Lerp + s );
		amount -= (t - Lerp) * (pt1.x-pt0.x);
		Lerp = t;
		// Wrapping to an adjacent line segment if we've gone to one of the edges.
		if( Lerp <= 0f ) {
			PointId = (PointId == 0 ? Island.Points.Length - 1 : PointId - 1);
			Lerp = 1f;
		}else if( Lerp >= 1f ) {
			PointId = (PointId == Island.Points.Length - 1 ? 0 : PointId + 1);
			Lerp = 0f;
		}
		if( PointId != prevID && OnSegment != null ) {
			OnSegment(this, Gradient);
		}
		return amount;
	}

	#endregion

	#region Static

	public static bool IsFlat(Vector2 grad) {
		return Mathf.Abs(grad.x) > CliffGradient * Mathf.Abs(grad.y);
	}
	public static bool IsGround(Vector2 grad) {
		return IsFlat(grad) && grad.x > 0f;
	}
	public static bool IsRoof(Vector2 grad) {
		return IsFlat(grad) && grad.x < 0f;
	}
	public static bool IsWall(Vector2 grad) {
		return !IsFlat(grad);
	}

	#endregion

	public override string ToString() {
		return Island + " @" + PointId + "+" + Lerp;
	}
}
