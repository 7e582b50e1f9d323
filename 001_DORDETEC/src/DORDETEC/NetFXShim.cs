/*
 * IsEnum is an extension that wraps Type.IsEnum and is used by InteropUtils.FromJson. Singleton
 * gives each subclass one lazily resolved instance. That instance is found or created on a
 * GameObject named after the subclass's full type name, and cached in a static field per subclass.
 */
using SimpleJson;
using System;
using UnityEngine;

public static class NetFXShim {
	public static bool IsEnum (this Type type) { return type.IsEnum; }
}

namespace DORDETEC {
[UnityEngine.AddComponentMenu("")]
public class Singleton<SubclassTy> : MonoBehaviour where SubclassTy : Singleton<SubclassTy> {
	public static readonly string SingletonName = typeof(SubclassTy).FullName;
	private static SubclassTy instance;

	public static SubclassTy Instance {
		get {
			// Unity's overloaded != treats a destroyed object as null, so the lookup runs again
			// after destruction.
			if (Singleton<SubclassTy>.instance != null)
				return Singleton<SubclassTy>.instance;

			// Fast path
			var found = FindObjectOfType(typeof(SubclassTy)) as SubclassTy;
			// A match must sit on a GameObject named SingletonName, such as "DORDETEC.Loop". A
			// component on any other object is skipped.
			if (found != null && IsValidSingleton(found)) {
				Singleton<SubclassTy>.instance = found;
				return Singleton<SubclassTy>.instance;
			}
			
			// Slightly or more slower path
			var go = GameObject.Find(Singleton<SubclassTy>.SingletonName);
			if (go != null) {
				var created = go.GetComponent<SubclassTy>();
				if (created != null && IsValidSingleton(created)) {
					Singleton<SubclassTy>.instance = created;
					return Singleton<SubclassTy>.instance;
				}
			}

			// All else failed, create path.
			Singleton<SubclassTy>.instance = Singleton<SubclassTy>.Create();
			return Singleton<SubclassTy>.instance;
		}
	}
	
	private static bool IsValidSingleton (SubclassTy candidate) {
		return candidate.name == SingletonName;
	}

	private static SubclassTy Create () {
		var root = new GameObject(SingletonName);
		var instance = root.AddComponent<SubclassTy>();
		// Keeps the created object across scene loads so the cached instance stays alive.
		DontDestroyOnLoad(root);
		return instance;
	}
}
}
