/*
 * Holds a named mesh as shared vertex and texture-coordinate arrays, plus batches that each pair a
 * material with an index array.
 */
using UnityEngine;

public class BatchedModel
{
	public class Batch
	{
		public	Material Material;
		public	int[]	Indices;
		
		public Batch (Material material, int[] indices)
		{
			Material = material;
			Indices = indices;
		}
	}

	public string		Name;
	public Vector3[]	Vertices;
	public Vector2[]	TexCoords;
	public Batch[]		Batches;
}
