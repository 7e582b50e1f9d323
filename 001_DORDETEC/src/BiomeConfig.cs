/*
 * Holds the three materials for one biome; Materials returns them in block, grass, grass-edge
 * order.
 */
using UnityEngine;

public class BiomeConfig : MonoBehaviour {
	public Material BlockMaterial;
	public Material GrassMaterial;
	public Material GrassEdgeMaterial;

	public Material[] Materials { get { return new [] {BlockMaterial, GrassMaterial, GrassEdgeMaterial}; } }
}
