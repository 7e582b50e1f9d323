/*
 * Merges many meshes into one vertex list, one UV list and one triangle-index list per material,
 * so they can be drawn as one mesh with a submesh per material. Each AppendModel overload first
 * adds the source's indices, shifted by the current vertex count, to the matching material batch,
 * then appends its vertices and UVs. CreateMesh writes the lists into a GameObject's mesh and
 * materials, and CreateBatchModel copies them into a BatchedModel that the second overload can
 * later re-append. Nothing is cleared between calls, so each append adds to what is already
 * stored.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class BatchGenerator
{
    public List<Vector3> Vertices = new List<Vector3>();
    public List<Vector2> TexCoords = new List<Vector2>();
    public List<Batch> Batches = new List<Batch>();

    public class Batch
    {
        public Material Material;
        public List<int> Indices = new List<int>();

        public Batch(Material material)
        {
            Material = material;
        }
    }

    /// <summary>
    /// Finds a material's batch by linear search and appends a new batch when none matches, so
    /// batch order follows first appearance and becomes the submesh order.
    /// </summary>
    private Batch GetBatch(Material material)
    {
        var batch = Batches.FirstOrDefault(b => b.Material == material);
        if (batch == null)
        {
            Batches.Add(batch = new Batch(material));
        }
        return batch;
    }

    public void AppendModel(Transform mdl, Transform relativeTo)
    {
        if (mdl == null) return;
        // With no reference transform, vertices end up in the model root's own local space.
        if (relativeTo == null) relativeTo = mdl;

        foreach (var renderer in mdl.GetComponentsInChildren<MeshRenderer>(true))
        {
            var filter = renderer.GetComponent<MeshFilter>();

            if (filter == null) continue;
            var sharedMesh = filter.sharedMesh;

            if (sharedMesh == null) continue;

            var transform = relativeTo.worldToLocalMatrix * renderer.transform.localToWorldMatrix;
            // The triple product of the transformed axes has the sign of the matrix determinant; a
            // negative value means the transform mirrors, which would turn triangles inside out.
            var flipWinding = Vector3.Dot(Vector3.Cross(transform.MultiplyVector(Vector3.right),
                                                        transform.MultiplyVector(Vector3.up)),
                                          transform.MultiplyVector(Vector3.forward)) < 0.0f;

            var materials = renderer.sharedMaterials;
            // Only submeshes that have a material contribute indices, though all of the mesh's
            // vertices are still appended below.
            for (int i = 0; i < sharedMesh.subMeshCount && i < materials.Length; i++)
            {
                var batch = GetBatch(materials[i]);
                var triangles = sharedMesh.GetIndices(i);
                for (int j = 0; j < triangles.Length; j++)
                {
                    // Reading the index list backwards turns triangle (a, b, c) into (c, b, a),
                    // undoing the winding reversal a mirroring transform causes.
                    var index = flipWinding ? triangles.Length-j-1 : j;
                    // Vertices.Count still excludes this mesh's vertices, so it is the base
                    // offset: with 100 vertices already stored, local index 5 becomes 105.
                    batch.Indices.Add(triangles[index] + Vertices.Count);
                }
            }

            for (int i = 0; i < sharedMesh.vertices.Length; i++)
            {
                Vertices.Add(transform.MultiplyPoint3x4(sharedMesh.vertices[i]));
                TexCoords.Add(sharedMesh.uv[i]);
            }
        }
    }

    public void AppendModel(BatchedModel mdl, Vector3 offset, bool mirror)
    {
        if (mdl == null) return;

        var model = mdl;
        for (int i = 0; i < mdl.Batches.Length; i++)
        {
            var batch = mdl.Batches[i];
            var batch2 = GetBatch(batch.Material);

            for (int j = 0; j < batch.Indices.Length; j++ )
            {
                // Negating x mirrors the model, so indices are reversed to keep faces pointing
                // outward.
                var index = mirror ? batch.Indices.Length-j-1 : j;
                batch2.Indices.Add(batch.Indices[index] + Vertices.Count);
            }
        }
        for (int i = 0; i < model.Vertices.Length; i++)
        {
            var pos = model.Vertices[i];
            // The mirror is applied before the offset, so the offset itself is not mirrored.
            if (mirror) pos.x *= -1;
            pos += offset;
            Vertices.Add(pos);
            TexCoords.Add(model.TexCoords[i]);
        }
    }

    public void CreateMesh(GameObject gameObject)
    {

        var meshFilter = gameObject.GetComponent<MeshFilter>();
        if (meshFilter == null)
        {
            meshFilter = gameObject.AddComponent<MeshFilter>();
        }
        var meshRenderer = gameObject.GetComponent<MeshRenderer>();
        if (meshRenderer == null)
        {
            meshRenderer = gameObject.AddComponent<MeshRenderer>();
        }

        var mesh = meshFilter.mesh;

        if (mesh == null)
        {
            mesh = meshFilter.mesh = new Mesh();
        }

        // Dropping the old triangles and UVs first keeps the existing index and UV data from
        // disagreeing with a vertex array of a different length.
        mesh.triangles = null;
        mesh.uv = null;

        mesh.vertices = Vertices.ToArray();
        mesh.uv = TexCoords.ToArray();
        // One submesh per batch, in batch order, matching the material array assigned below.
        mesh.subMeshCount = Batches.Count;

        for (int i = 0; i < Batches.Count; i++)
        {
            var batch = Batches[i];
            mesh.SetTriangles(batch.Indices.ToArray(), i);
        }

        meshRenderer.materials = Batches.Select(b => b.Material).ToArray();
    }

    public BatchedModel CreateBatchModel()
    {
        return new BatchedModel
        {
            Vertices=Vertices.ToArray(),
            TexCoords=TexCoords.ToArray(),
            Batches=Batches.Select(b => new BatchedModel.Batch(b.Material, b.Indices.ToArray())).ToArray(),
        };
    }
}
