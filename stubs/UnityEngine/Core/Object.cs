// Stands in for the game engine's base object: the engine's null, Instantiate, Destroy, Find, and its serialisation rules.
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string objectName = "";

		/// <summary>A component shares its GameObject's name.</summary>
		public string name
		{
			get => this is Component c ? c.gameObject.objectName : objectName;
			set
			{
				if (this is Component c)
					c.gameObject.objectName = value;
				else
					objectName = value;
			}
		}

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

		/// <summary>A destroyed object equals null, as in the engine.</summary>
		public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object exists) => !IsNull(exists);
		public override bool Equals(object other) => (other == null || other is Object) && this == (Object)other;
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static void Destroy(Object obj) => Destroy(obj, 0);

		/// <summary>Takes effect at the end of the frame in which t seconds have passed.</summary>
		public static void Destroy(Object obj, float t)
		{
			if (!IsNull(obj))
				Host.destroys.Add((obj, Time.now + t));
		}

		public static void DontDestroyOnLoad(Object target) { }

		public static Object FindObjectOfType(Type type) => Host.components.FirstOrDefault(c => type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy);
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static T[] FindObjectsOfType<T>() where T : Object => Host.components.OfType<T>().Where(c => (c as Component).gameObject.activeInHierarchy).ToArray();

		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, position, rotation);

		/// <summary>
		/// Clones a GameObject's hierarchy (or a component's GameObject); references into the cloned hierarchy point at
		/// the clones. The clones get Awake and OnEnable once all are copied.
		/// </summary>
		static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<Object, Object>();
			var root = original as GameObject ?? (original as Component)?.gameObject;
			if (root == null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				Serial.Copy(original, copy, map, 0);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var clone = CloneTree(root, null, map);
			clone.transform.localPosition = position ?? root.transform.position;
			clone.transform.localRotation = rotation ?? root.transform.rotation;
			foreach (var pair in map)
				if (pair.Key is Component src && !(src is Transform))
					Serial.Copy(src, pair.Value, map, 0);
			clone.name = root.name + "(Clone)";
			clone.activeSelf = root.activeSelf;
			clone.Refresh();
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name) { activeSelf = parent != null && src.activeSelf };
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.SetParent(parent, false);
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (var c in src.components)
				if (!(c is Transform))
				{
					var copy = go.Attach(c.GetType());
					if (c is Behaviour b)
						((Behaviour)copy).isEnabled = b.isEnabled;
					map[c] = copy;
				}
			foreach (var child in src.transform.children)
				CloneTree(child.gameObject, go.transform, map);
			return go;
		}
	}

	public class ScriptableObject : Object
	{
		/// <summary>Made as the engine loads an asset: serialisation defaults on its fields.</summary>
		public ScriptableObject() => Serial.Defaults(this, 0);
	}

	/// <summary>The engine's serialisation rules, as far as new components and clones show them.</summary>
	static class Serial
	{
		static readonly Assembly engine = typeof(Object).Assembly;

		static IEnumerable<FieldInfo> Fields(Type t)
		{
			for (; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					yield return f;
		}

		static bool IsSerialized(FieldInfo f) => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && f.DeclaringType.Assembly != engine && IsSerializable(f.FieldType, true);

		static bool IsSerializable(Type t, bool allowCollection)
		{
			if (t.IsArray)
				return allowCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return allowCollection && IsSerializable(t.GetGenericArguments()[0], false);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || (t.IsValueType && t.Assembly == engine) || IsSerializableClass(t) || (t.IsValueType && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly);
		}

		static bool IsSerializableClass(Type t) => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(t);

		/// <summary>Null serialised fields become empty strings, arrays and lists, or new [Serializable] instances; then OnAfterDeserialize.</summary>
		internal static void Defaults(object o, int depth)
		{
			foreach (var f in Fields(o.GetType()))
			{
				if (!IsSerialized(f))
					continue;
				var v = f.GetValue(o);
				var t = f.FieldType;
				if (v == null && depth < 7)
				{
					if (t == typeof(string))
						v = "";
					else if (t.IsArray)
						v = Array.CreateInstance(t.GetElementType(), 0);
					else if (t.IsGenericType || IsSerializableClass(t))
						v = New(t);
					f.SetValue(o, v);
				}
				if (v != null && IsSerializableClass(v.GetType()) && depth < 7)
					Defaults(v, depth + 1);
			}
			if (o is ISerializationCallbackReceiver r)
				r.OnAfterDeserialize();
		}

		/// <summary>
		/// Copies the serialised fields of src into dst (the engine's own components: every field below Component).
		/// Objects are remapped through map, [Serializable] classes, lists and arrays copied by value.
		/// </summary>
		internal static void Copy(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			(src as ISerializationCallbackReceiver)?.OnBeforeSerialize();
			foreach (var f in Fields(src.GetType()))
				if (f.DeclaringType.Assembly == engine)
					f.SetValue(dst, f.GetValue(src) switch { Object o => Remap(o, map), Array a => a.Clone(), var v => v });
				else if (IsSerialized(f))
					f.SetValue(dst, Value(f.GetValue(src), map, depth));
			Defaults(dst, depth);
		}

		/// <summary>
		/// As the engine's serialiser: the parameterless constructor where there is one, else an uninitialised object.
		/// </summary>
		static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
			? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

		static Object Remap(Object o, Dictionary<Object, Object> map) => o is not null && map.TryGetValue(o, out var m) ? m : o;

		static object Value(object v, Dictionary<Object, Object> map, int depth)
		{
			switch (v)
			{
				case null:
				case string:
					return v;
				case Object o:
					return Remap(o, map);
				case Array a:
					var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++)
						array.SetValue(Value(a.GetValue(i), map, depth), i);
					return array;
				case IList l when v.GetType().IsGenericType:
					var list = (IList)Activator.CreateInstance(v.GetType());
					foreach (var e in l)
						list.Add(Value(e, map, depth));
					return list;
			}
			if (!IsSerializableClass(v.GetType()) || depth >= 7)
				return v;
			var copy = New(v.GetType());
			Copy(v, copy, map, depth + 1);
			return copy;
		}
	}
}
