/*
 * Tags a pooled instance with the prefab it came from.
 */
using UnityEngine;

namespace DORDETEC {
public class ManagedPoolSpawn : MonoBehaviour {
	public GameObject Prefab;
}
}
