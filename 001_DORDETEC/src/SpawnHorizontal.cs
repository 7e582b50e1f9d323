/*
 * Keeps a horizontal strip of randomly chosen tiles covering the camera's visible x range at this
 * object's depth. The spawned list is ordered left to right. LateUpdate seeds one tile at the
 * camera's x when the list is empty, then trims or extends each end. New tiles come from
 * ManagedPool and are placed flush against their neighbour, and removed ones go back to the pool.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnHorizontal : MonoBehaviour {

	[System.Serializable]
	public class Tile {
		public Transform Object;
		public float SizeLeft = 5;
		public float SizeRight = 5;
	}

	[System.Serializable]
	public class Instance {
		public Tile Prefab;
		public Transform Object;
		
		/// <summary>
		/// Extents come from the prefab's Tile settings, measured from the instance's position.
		/// </summary>
		public float SizeLeft { get { return Prefab.SizeLeft; } }
		public float SizeRight { get { return Prefab.SizeRight; } }
		
		public float Left { get { return Object.position.x - SizeLeft; } }
		public float Right { get { return Object.position.x + SizeRight; } }
	}
	
	public CameraManager CameraManager;

	public Tile[] Prefabs;
	
	List<Instance> spawned = new List<Instance>();
	
	void LateUpdate () {
		if (CameraManager == null)
			CameraManager = FindObjectOfType<CameraManager>();
		
		float leftX, rightX;
		CameraManager.GetVisibleRange(transform.position.z, out leftX, out rightX);
		
		if (spawned.Count == 0) {
			var position = transform.position;
			position.x = Camera.main.transform.position.x;
			var first = SpawnPrefab();
			first.Object.position = position;
			spawned.Add(first);
		}
		
		// At most 100 additions or removals per side each frame. The loop stops once the first
		// tile straddles the left edge.
		for (int i = 0; i < 100; i++) {
			if (spawned.Count == 0)
				break;
			if (spawned[0].Right < leftX) {
				// remove first
				RemoveAt(0);
			}
			else if (spawned[0].Left > leftX) {
				// add on left
				SpawnAt(spawned[0], -1);
			}
			else {
				break;
			}
		}
		
		for (int i = 0; i < 100; i++) {
			if (spawned.Count == 0)
				break;
			var last = spawned[spawned.Count - 1];
			if (last.Left > rightX) {
				// remove last
				RemoveAt(spawned.Count - 1);
			}
			else if (last.Right < rightX) {
				// add on right
				SpawnAt(last, 1);
			}
			else {
				break;
			}
		}
		
	}

	Instance SpawnAt (Instance from, int dir) {
		var tile = Prefabs.SelectRandom();
		var instance = SpawnPrefab();
		// Neighbours touch edge to edge: a tile at x 0 with SizeLeft 5, joined on the left by one
		// with SizeRight 5, puts the new tile at x −10.
		instance.Object.position = from.Object.position + Vector3.right * (dir < 0 ? -(instance.SizeRight + from.SizeLeft) : (instance.SizeLeft + from.SizeRight));
		if (dir < 0)
			spawned.Insert(0, instance);
		else
			spawned.Add(instance);
		return instance;
	}
	
	protected virtual Instance SpawnPrefab (Tile prefab = null) {
		if (prefab == null)
			prefab = Prefabs.SelectRandom();
		var instance = DORDETEC.ManagedPool.Instantiate(prefab.Object);
		instance.parent = transform;
		
		return new Instance() {
			Object = instance,
			Prefab = prefab
		};
	}
	
	public virtual void RemoveAt (int index) {
		DORDETEC.ManagedPool.Destroy(spawned[index].Object.gameObject);
		spawned.RemoveAt(index);
	}
	
	/// <summary>
	/// After clearing, the next LateUpdate reseeds a tile at the camera's x.
	/// </summary>
	public virtual void Clear () {
		for (int i = 0; i < spawned.Count; i++) {
			Destroy(spawned[i].Object.gameObject);
		}
		spawned.Clear();
	}

}
