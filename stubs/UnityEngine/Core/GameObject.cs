// Stands in for the game engine's scene objects: GameObject, Component, Behaviour and Transform.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		/// <summary>Set on a registered resource's hierarchy: out of the scene, like an asset.</summary>
		internal bool asset;

		public GameObject(string name)
		{
			this.name = name;
			Host.objects.Add(this);
			transform = (Transform)Attach(typeof(Transform));
		}

		public Transform transform { get; }
		public bool activeSelf { get; internal set; } = true;
		public bool activeInHierarchy => activeSelf && !asset && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

		/// <summary>
		/// Matches the name alone, so a path such as "A/B" finds nothing here, while Unity's
		/// GameObject.Find follows it down the hierarchy.
		/// </summary>
		public static GameObject Find(string name) => Host.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (activeSelf == value)
				return;
			activeSelf = value;
			Refresh();
		}

		/// <summary>Brings every behaviour below up to date with its active and enabled state (Awake, OnEnable, OnDisable).</summary>
		internal void Refresh()
		{
			foreach (var c in components.ToArray())
				(c as MonoBehaviour)?.Refresh();
			foreach (var t in transform.children.ToArray())
				t.gameObject.Refresh();
		}

		internal Component Attach(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			if (!asset)
				Host.components.Add(c);
			return c;
		}

		/// <summary>Adds what [RequireComponent] asks for first; serialisation defaults, then Awake/OnEnable on an active object.</summary>
		internal Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.type) == null)
					AddComponent(r.type);
			var c = Attach(type);
			Serial.Defaults(c, 0);
			(c as MonoBehaviour)?.Refresh();
			return c;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

		public T GetComponent<T>()
		{
			foreach (var c in components)
				if (c is T t)
					return t;
			return default;
		}

		public void SendMessage(string methodName, SendMessageOptions options) => Send(methodName, null, options);
		public void SendMessage(string methodName, object value) => Send(methodName, value, SendMessageOptions.RequireReceiver);

		/// <summary>Calls the method on every MonoBehaviour of this object; exceptions reach the caller.</summary>
		internal void Send(string methodName, object value, SendMessageOptions options)
		{
			var received = false;
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour && Host.Call(c, methodName, value))
					received = true;
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}

	public partial class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public T GetComponent<T>() => go.GetComponent<T>();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var found = new List<T>();
			Collect(go, includeInactive, found);
			return found.ToArray();
		}

		static void Collect<T>(GameObject g, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !g.activeInHierarchy)
				return;
			found.AddRange(g.components.OfType<T>());
			foreach (var t in g.transform.children)
				Collect(t.gameObject, includeInactive, found);
		}

		public void SendMessage(string methodName, object value) => go.Send(methodName, value, SendMessageOptions.RequireReceiver);
	}

	public class Behaviour : Component
	{
		internal bool isEnabled = true;

		public bool enabled
		{
			get => isEnabled;
			set
			{
				if (isEnabled == value)
					return;
				isEnabled = value;
				(this as MonoBehaviour)?.Refresh();
			}
		}
	}

	public class Transform : Component
	{
		Transform parent_;
		internal readonly List<Transform> children = new List<Transform>();

		internal Transform() { }

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		/// <summary>Setting it keeps the world position, rotation and scale.</summary>
		public Transform parent { get => parent_; set => SetParent(value, true); }

		/// <summary>
		/// Internal here, so game code can't call SetParent as it can in Unity; it is reached only
		/// through the parent setter, which always keeps the world position.
		/// </summary>
		internal void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, parent_))
				return;
			Vector3 pos = position, scale = lossyScale;
			var rot = rotation;
			parent_?.children.Remove(this);
			parent_ = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				localScale = p is null ? scale : Div(scale, p.lossyScale);
			}
			gameObject.Refresh();
		}

		static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);

		public Vector3 position
		{
			get => parent_ is null ? localPosition : parent_.TransformPoint(localPosition);
			set => localPosition = parent_ is null ? value : parent_.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => parent_ is null ? localRotation : parent_.rotation * localRotation;
			set => localRotation = parent_ is null ? value : Quaternion.Inverse(parent_.rotation) * value;
		}

		internal Vector3 lossyScale => parent_ is null ? localScale : Vector3.Scale(parent_.lossyScale, localScale);

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				var m = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return parent_ is null ? m : parent_.localToWorldMatrix * m;
			}
		}

		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

		public Vector3 TransformPoint(Vector3 p)
		{
			var v = localPosition + Quaternion.Rotate(localRotation, Vector3.Scale(localScale, p));
			return parent_ is null ? v : parent_.TransformPoint(v);
		}

		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var v = parent_ is null ? p : parent_.InverseTransformPoint(p);
			return Div(Quaternion.Rotate(Quaternion.Inverse(localRotation), v - localPosition), localScale);
		}

		public Vector3 TransformDirection(Vector3 d) => Quaternion.Rotate(rotation, d);
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Rotate(Quaternion.Inverse(rotation), d);
		public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position);

		/// <summary>Follows a path of child names ("A/B"), inactive children included.</summary>
		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
				if ((t = t.children.FirstOrDefault(c => c.name == part)) is null)
					return null;
			return t;
		}
	}
}
