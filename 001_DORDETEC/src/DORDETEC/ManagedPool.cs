/*
 * Keeps per-prefab stacks of inactive instances: Obtain reuses one when it can and instantiates a
 * new one otherwise, and Release deactivates an object and pushes it back under this pool's
 * transform. Each instance the pool creates carries a ManagedPoolSpawn naming its prefab, which is
 * how Release finds the right pool. A prefab-keyed dictionary mirrors the serialized Pools list;
 * it is rebuilt after deserialization and extended by RequirePool. The static Instantiate and
 * Destroy overloads hide Unity's versions and route through the singleton.
 */
using UnityEngine;
using System.Collections.Generic;

#pragma warning disable 618

namespace DORDETEC {
public class ManagedPool : Singleton<ManagedPool>, ISerializationCallbackReceiver {
	[System.Serializable]
	public class PoolPrefill {
		public GameObject Prefab;
		public int TargetCount;
	}

	[System.Serializable]
	public class Pool {
		public string Identifier;
		public int RecycleCount;
		public GameObject Prefab;
		public Stack<GameObject> Objects = new Stack<GameObject>();
	}

	public PoolPrefill[] PoolPrefills;
	public List<Pool> Pools;
	public int PoolHits;
	public int PoolMisses;

	private Dictionary<GameObject, Pool> poolsByPrefab = new Dictionary<GameObject, Pool>();

	void ISerializationCallbackReceiver.OnAfterDeserialize() {
		for (int i = 0; i < Pools.Count; ++i) {
			Pool pool = Pools[i];

			// If two serialized pools share a prefab, the first one in the list keeps the
			// dictionary entry.
			if (poolsByPrefab.ContainsKey(pool.Prefab)) { continue; }

			poolsByPrefab.Add(pool.Prefab, pool);
		}
	}

	void ISerializationCallbackReceiver.OnBeforeSerialize() {}

	protected void Awake() {
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// On first use of a prefab, creates a pool named after it and registers that pool in both the
	/// dictionary and the Pools list.
	/// </summary>
	private Pool RequirePool(GameObject prefab) {
		Pool pool = null;

		if (!poolsByPrefab.TryGetValue(prefab, out pool)) {
			pool = new Pool() {
				Identifier = prefab.name,
				Prefab = prefab
			};

			poolsByPrefab.Add(prefab, pool);
			Pools.Add(pool);
		}

		return pool;
	}

	private GameObject CreateFromPrefab(GameObject prefab) {
		GameObject instance = Object.Instantiate(prefab);
		// An existing tag on the prefab is reused, so a second ManagedPoolSpawn is not added.
		ManagedPoolSpawn poolSpawn = instance.GetComponent<ManagedPoolSpawn>();

		if (poolSpawn == null) {
			poolSpawn = instance.AddComponent<ManagedPoolSpawn>();
		}

		poolSpawn.Prefab = prefab;

		return instance;
	}

	public GameObject Obtain(GameObject prefab) {
		if (prefab == null) { throw new System.ArgumentException("Cannot obtain from null prefab", "prefab"); }

		Pool pool = RequirePool(prefab);
		GameObject result = null;

		// Unity treats destroyed objects as null, so a pooled object destroyed elsewhere pops as
		// null and is skipped; the loop keeps popping until it gets a live object or the stack
		// empties and a new instance is made.
		while (result == null) {
			if (pool.Objects.Count == 0) {
				result = CreateFromPrefab(prefab);
				// Misses count fresh instantiations and hits count reuses; instances made by
				// Prefill count as neither.
				++PoolMisses;
			}
			else {
				result = pool.Objects.Pop();

				if (result == null) { continue; }

				++pool.RecycleCount;
				++PoolHits;

				result.SendMessage("OnPoolReused", SendMessageOptions.DontRequireReceiver);
			}
		}

		// The object is moved from under the pool's transform to the pool's own parent, and it is
		// already active when OnPoolObtain arrives.
		result.transform.parent = transform.parent;
		result.SetActive(true);
		result.SendMessage("OnPoolObtain", SendMessageOptions.DontRequireReceiver);

		return result;
	}

	public void Release(GameObject gameObject) {
		if (gameObject == null) { throw new System.ArgumentException("Cannot destroy null game object", "gameObject"); }

		ManagedPoolSpawn spawn = gameObject.GetComponent<ManagedPoolSpawn>();

		// Objects this pool did not create, or that were marked unusable, are destroyed outright
		// instead of pooled.
		if (spawn == null || spawn.Prefab == null) {
			Object.Destroy(gameObject);
			return;
		}

		Pool pool = RequirePool(spawn.Prefab);

		pool.Objects.Push(gameObject);
		gameObject.transform.parent = transform;
		gameObject.SendMessage("OnPoolRelease", SendMessageOptions.DontRequireReceiver);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Clears and removes the ManagedPoolSpawn tag, so a later Release destroys the object instead
	/// of pooling it.
	/// </summary>
	public void MarkUnusable(GameObject gameObject) {
		ManagedPoolSpawn spawn = gameObject.GetComponent<ManagedPoolSpawn>();

		if (spawn != null) {
			spawn.Prefab = null;
			Object.Destroy(spawn);
		}
	}

	public void Prefill() {
		for (int i = 0; i < PoolPrefills.Length; ++i) {
			PoolPrefill prefill = PoolPrefills[i];
			Pool pool = RequirePool(prefill.Prefab);

			// Tops up to TargetCount and never removes extras: with a target of 5 and 2 stacked
			// objects, three new inactive instances are pushed.
			while (prefill.TargetCount > pool.Objects.Count) {
				GameObject instance = CreateFromPrefab(prefill.Prefab);

				instance.transform.parent = transform;
				instance.SetActive(false);

				pool.Objects.Push(instance);
				instance.SendMessage("OnPoolPrefill", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public static new Object Instantiate(Object prefab) {
		if (prefab == null) { throw new System.ArgumentNullException("prefab"); }

		GameObject gameObjectPrefab = prefab as GameObject;
		Component componentPrefab = prefab as Component;

		if (gameObjectPrefab != null) {
			return Singleton<ManagedPool>.Instance.Obtain(gameObjectPrefab);
		}
		else if (componentPrefab != null) {
			GameObject gameObject = Singleton<ManagedPool>.Instance.Obtain(componentPrefab.gameObject);

			return gameObject.GetComponent(componentPrefab.GetType());
		}
		else {
			throw new System.ArgumentException("Expected GameObject, or Component", "prefab");
		}
	}

	public static new Object Instantiate(Object prefab, Vector3 position, Quaternion rotation) {
		Object result = Instantiate(prefab);
		GameObject gameObject = result as GameObject;
		Component component = result as Component;

		Transform transform = null;

		if (gameObject != null) {
			transform = gameObject.transform;
		}
		else if (component != null) {
			transform = component.transform;
		}

		if (transform != null) {
			transform.position = position;
			transform.rotation = rotation;
		}

		return result;
	}

	public static new ComponentTy Instantiate<ComponentTy>(ComponentTy prefab) where ComponentTy : Component {
		return (ComponentTy)Instantiate((Object)prefab);
	}

	public static new ComponentTy Instantiate<ComponentTy>(ComponentTy prefab, Vector3 position, Quaternion rotation) where ComponentTy : Component {
		return (ComponentTy)Instantiate((Object)prefab, position, rotation);
	}

	public static new void Destroy(Object obj) {
		GameObject gameObject = obj as GameObject;

		if (gameObject == null) { throw new System.ArgumentException("Expected non-null GameObject", "obj"); }

		Singleton<ManagedPool>.Instance.Release(gameObject);
	}

	public static new void DestroyImmediate(Object any) {
		throw new System.NotImplementedException("Destroy immediate is not implemented for pooling");
	}
}
}
