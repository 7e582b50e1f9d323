// Stands in for the engine's colliders and the trigger step of its physics: no bodies move; colliders whose
// world bounds begin to overlap get OnTriggerEnter.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public partial class Component
	{
		public Collider collider => GetComponent<Collider>();
		public Renderer renderer => GetComponent<Renderer>();
		public Animation animation => GetComponent<Animation>();
	}

	public abstract class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		/// <summary>
		/// Axis-aligned, in world space.
		/// </summary>
		public abstract Bounds bounds { get; }

		internal bool Live => this && enabled && gameObject.activeInHierarchy;

		internal static bool Overlap(Bounds a, Bounds b)
		{
			Vector3 aMin = a.min, aMax = a.max, bMin = b.min, bMax = b.max;
			return aMin.x <= bMax.x && bMin.x <= aMax.x && aMin.y <= bMax.y && bMin.y <= aMax.y && aMin.z <= bMax.z && bMin.z <= aMax.z;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		/// <summary>
		/// Encloses the eight corners of the box through the transform.
		/// </summary>
		public override Bounds bounds
		{
			get
			{
				var corners = Enumerable.Range(0, 8).Select(i => transform.TransformPoint(center + Vector3.Scale(size, new Vector3((i & 1) - 0.5f, (i >> 1 & 1) - 0.5f, (i >> 2) - 0.5f)))).ToList();
				var min = new Vector3(corners.Min(p => p.x), corners.Min(p => p.y), corners.Min(p => p.z));
				var max = new Vector3(corners.Max(p => p.x), corners.Max(p => p.y), corners.Max(p => p.z));
				return new Bounds((min + max) / 2, max - min);
			}
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		/// <summary>
		/// The radius scales with the largest axis of the lossy scale.
		/// </summary>
		public override Bounds bounds
		{
			get
			{
				var s = transform.lossyScale;
				var r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
				return new Bounds(transform.TransformPoint(center), Vector3.one * (2 * r));
			}
		}
	}

	public static partial class Host
	{
		/// <summary>
		/// The pairs of colliders overlapping at the last step.
		/// </summary>
		static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		/// <summary>
		/// Each pair of live colliders of different objects that begins to overlap sends OnTriggerEnter to
		/// both objects (once, until they part or one is disabled).
		/// </summary>
		static partial void StepTriggers()
		{
			var live = components.OfType<Collider>().Where(c => c.Live).ToList();
			var bounds = live.ConvertAll(c => c.bounds);
			var now = new HashSet<(Collider, Collider)>();
			for (var i = 0; i < live.Count; i++)
				for (var j = i + 1; j < live.Count; j++)
				{
					Collider a = live[i], b = live[j];
					if (ReferenceEquals(a.gameObject, b.gameObject) || !Collider.Overlap(bounds[i], bounds[j]))
						continue;
					now.Add((a, b));
					if (!touching.Contains((a, b)) && a.Live && b.Live)
					{
						Safe(() => a.gameObject.Send("OnTriggerEnter", b, SendMessageOptions.DontRequireReceiver));
						Safe(() => b.gameObject.Send("OnTriggerEnter", a, SendMessageOptions.DontRequireReceiver));
					}
				}
			touching = now;
		}
	}
}
