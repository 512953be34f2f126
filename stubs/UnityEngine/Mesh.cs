// Stand-in for Unity's meshes: vertex, triangle, normal and UV arrays with bounds and normal
// recalculation, and the MeshFilter that holds one. Nothing is drawn.
using System;
using System.Linq;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Vector2[] _uv = new Vector2[0];
        private int[] _triangles = new int[0];

        public Mesh() { name = ""; }

        /// <summary>Setting the vertices recalculates the bounds, as Unity does.</summary>
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set { _vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); RecalculateBounds(); } }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Bounds bounds { get; set; }

        /// <summary>Indices three per triangle; each must name an existing vertex.</summary>
        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            set
            {
                value ??= new int[0];
                if (value.Length % 3 != 0 || value.Any(i => i < 0 || i >= _vertices.Length))
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
                _triangles = (int[])value.Clone();
                RecalculateBounds();
            }
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices) b.Encapsulate(v);
            bounds = b;
        }

        /// <summary>Each vertex's normal: the sum of its triangles' face normals (area-weighted), normalized.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < _triangles.Length; i += 3)
            {
                int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
                var face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }

        internal Mesh Copy() => new Mesh { name = name, _vertices = _vertices, _normals = _normals, _uv = _uv, _triangles = _triangles, bounds = bounds };
    }

    public sealed class MeshFilter : Component
    {
        private Mesh _mesh;

        public Mesh sharedMesh { get; set; }

        /// <summary>The filter's own mesh: on first read a copy of the shared mesh (or a new empty one), as Unity does.</summary>
        public Mesh mesh
        {
            get
            {
                if (_mesh == null)
                {
                    _mesh = sharedMesh != null ? sharedMesh.Copy() : new Mesh();
                    if (sharedMesh != null) _mesh.name = sharedMesh.name + " Instance";
                    sharedMesh = _mesh;
                }
                return _mesh;
            }
            set { _mesh = value; sharedMesh = value; }
        }
    }
}
