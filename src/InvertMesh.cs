/*
 * On start, replaces the object's mesh with a copy turned inside out, so its faces render from the
 * other side. The same copy is given to the collider.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshCollider))]
public class InvertMesh : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        var meshFilter = GetComponent<MeshFilter>();
        var meshCollider = GetComponent<MeshCollider>();

        if (meshFilter != null)
        {
            var newMesh = InvertMeshData(meshFilter.sharedMesh);
            meshFilter.mesh = newMesh;
            if (meshCollider != null)
            {
                meshCollider.sharedMesh = null;
                meshCollider.sharedMesh = newMesh;
            }
        }
    }

    private Mesh InvertMeshData(Mesh mesh)
    {
        var newMesh = new Mesh();
        newMesh.vertices = mesh.vertices;

        var triangles = mesh.triangles;
        // Swapping the first two indices of each triangle reverses its winding, which flips the
        // front face. For example, (0,1,2) becomes (1,0,2).
        for (var i = 0; i < triangles.Length; i += 3)
        {
            (triangles[i + 1], triangles[i]) = (triangles[i], triangles[i + 1]);
        }
        newMesh.triangles = triangles;

        var normals = mesh.normals;
        for (var i = 0; i < normals.Length; i++)
        {
            // Normals are negated to match the flipped faces, so lighting follows them.
            normals[i] = -normals[i];
        }
        newMesh.normals = normals;

        // Only vertices, triangles, normals and UVs are carried over to the new mesh.
        newMesh.uv = mesh.uv;

        return newMesh;
    }
}
