/*
 * Context-menu action that merges the meshes of active child MeshFilters into this object's own
 * mesh, with one submesh per distinct material. Each child's indices are shifted by the vertex
 * count so far and grouped by material, and its vertices are moved into this object's local space.
 * Its renderer is then disabled so the geometry is not drawn twice. Running it again rebuilds the
 * mesh, since the target mesh is cleared first.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[AddComponentMenu("Mesh/Combine Children")]
public class CombineChildren : MonoBehaviour
{
    private class Batch
    {
        public Material Material;
        public List<int> Indices = new List<int>();
        
        public Batch (Material material)
        {
            Material = material;
        }
    }

    [ContextMenu("Combine Meshes")]
    public void Combine()
    {
        var meshFilter = GetComponent<MeshFilter>();
        var meshRenderer = GetComponent<MeshRenderer>();
        
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> texCoords = new List<Vector2>();
        List<Batch> batches = new List<Batch>();

        var filters = GetComponentsInChildren<MeshFilter>();
        foreach (var filter in filters)
        {
            // GetComponentsInChildren also returns this object's own filter, which is the target,
            // so it is skipped.
            if (filter == meshFilter) continue;
            
            var mesh = filter.sharedMesh;
            var renderer = filter.GetComponent<MeshRenderer>();

            for (int i = 0; i < mesh.subMeshCount; i++)
            {
                var material = renderer.sharedMaterials[i];
                var batch = batches.FirstOrDefault(b => b.Material == material);
                if (batch == null) {
                    batches.Add(batch = new Batch(material));
                }

                var indices = mesh.GetIndices(i);
                // The offset is taken before this child's vertices are added, so it points at the
                // child's first vertex in the combined list.
                batch.Indices.AddRange(indices.Select(index => index + vertices.Count));
            }
            var ttransform = transform.worldToLocalMatrix*filter.transform.localToWorldMatrix;
            vertices.AddRange(mesh.vertices.Select(v => ttransform.MultiplyPoint3x4(v)).ToArray());
            texCoords.AddRange(mesh.uv);
            renderer.enabled = false;
        }

        if (meshFilter.sharedMesh == null) {
            meshFilter.sharedMesh = new Mesh();
        }

        Mesh m = meshFilter.sharedMesh;
        m.Clear();
        
        m.vertices = vertices.ToArray();
        m.uv = texCoords.ToArray();
        m.subMeshCount = batches.Count;
        for (int i = 0; i < batches.Count; i++)
        {
            var batch = batches[i];
            m.SetTriangles(batch.Indices.ToArray(), i);
        }

        // Materials are listed in batch order so material i matches submesh i.
        meshRenderer.sharedMaterials = batches.Select(b => b.Material).ToArray();
    }
}
