// Stand-in for Unity's physics: colliders with world bounds (axis-aligned boxes), rigidbodies
// stepped by the loop (velocity integrates, then the body moves and is pushed out of the solid
// colliders it runs into), raycasts and box checks against the colliders' bounds, and layers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Internal;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126,
    }

    /// <summary>A bit mask of layers (bit N = layer N).</summary>
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] _names = new string[32];
        static LayerMask()
        {
            _names[0] = "Default"; _names[1] = "TransparentFX"; _names[2] = "Ignore Raycast";
            _names[4] = "Water"; _names[5] = "UI";
        }

        private int _mask;
        public static implicit operator int(LayerMask mask) => mask._mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { _mask = intVal };

        /// <summary>The project's layer settings: a scene composition names its own layers here.</summary>
        public static void SetLayerName(int layer, string name) => _names[layer] = name;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    public static partial class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        /// <summary>Other stand-ins may step with the physics here.</summary>
        internal static event Action<float> StepBodies;

        internal static void Step(float dt)
        {
            foreach (var rb in Engine.FindAll<Rigidbody>(false).ToList())
                if (!rb.destroyed) rb.Step(dt);
            StepBodies?.Invoke(dt);
        }

        /// <summary>Enabled colliders of active objects that the mask and trigger rule let through.</summary>
        internal static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            return Engine.FindAll<Collider>(false).Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger));
        }

        /// <summary>The nearest collider whose world bounds the ray enters within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            bool found = false;
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
            {
                if (!RayBox(ray, c.bounds, out float d, out var normal) || d > maxDistance) continue;
                if (found && d >= hitInfo.distance) continue;
                hitInfo = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d), normal = normal };
                found = true;
            }
            return found;
        }

        /// <summary>Does the box (center, half extents, rotation) overlap any collider's bounds?</summary>
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask, QueryTriggerInteraction queryTriggerInteraction)
            => OverlapBox(center, halfExtents, orientation, layermask, queryTriggerInteraction).Length > 0;

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction q)
        {
            var box = new Bounds(center, Vector3.zero);
            for (int i = 0; i < 8; i++)
                box.Encapsulate(center + orientation * new Vector3((i & 1) == 0 ? -halfExtents.x : halfExtents.x, (i & 2) == 0 ? -halfExtents.y : halfExtents.y, (i & 4) == 0 ? -halfExtents.z : halfExtents.z));
            return Candidates(layerMask, q).Where(c => Overlap(box, c.bounds)).ToArray();
        }

        /// <summary>Boxes that share some volume (touching faces do not count).</summary>
        internal static bool Overlap(Bounds a, Bounds b)
            => a.min.x < b.max.x && a.max.x > b.min.x && a.min.y < b.max.y && a.max.y > b.min.y && a.min.z < b.max.z && a.max.z > b.min.z;

        /// <summary>Slab test: distance along the ray to where it enters the box (0 when it starts inside).</summary>
        internal static bool RayBox(Ray ray, Bounds b, out float distance, out Vector3 normal)
        {
            float tMin = 0f, tMax = float.PositiveInfinity;
            normal = Vector3.zero;
            var mn = b.min; var mx = b.max;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = ray.origin[axis], d = ray.direction[axis];
                if (Mathf.Abs(d) < 1e-9f)
                {
                    if (o < mn[axis] || o > mx[axis]) { distance = 0f; return false; }
                    continue;
                }
                float t1 = (mn[axis] - o) / d, t2 = (mx[axis] - o) / d;
                float sign = -1f;
                if (t1 > t2) { var t = t1; t1 = t2; t2 = t; sign = 1f; }
                if (t1 > tMin) { tMin = t1; normal = Vector3.zero; normal[axis] = sign; }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) { distance = 0f; return false; }
            }
            distance = tMin;
            return true;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>The world box around the local box center ± half size; empty, as in Unity, while the collider is disabled or its object inactive.</summary>
        protected Bounds WorldBox(Vector3 center, Vector3 size)
        {
            if (!enabled || !gameObject.activeInHierarchy) return new Bounds();
            var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
            var h = size * 0.5f;
            for (int i = 0; i < 8; i++)
                b.Encapsulate(transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z)));
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => WorldBox(center, size);
    }

    /// <summary>Collides by its mesh's bounding box.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public override Bounds bounds
        {
            get
            {
                var mesh = sharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return base.bounds;
                var lb = mesh.bounds;
                return WorldBox(lb.center, lb.size);
            }
        }
    }

    /// <summary>
    /// A body moved by the loop each physics step: gravity, the forces added since the last step
    /// and damping change the velocity, frozen axes stay put, then the transform moves by velocity
    /// times the step, and is pushed back out of any solid collider it ran into (the velocity
    /// into that collider is dropped). Kinematic bodies do not move.
    /// </summary>
    public class Rigidbody : Component
    {
        private Vector3 _velocity, _accel;

        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public Vector3 linearVelocity { get => _velocity; set => _velocity = Freeze(value); }
        public Vector3 position { get => transform.position; set => transform.position = value; }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            float m = Mathf.Max(mass, 1e-7f);
            switch (mode)
            {
                case ForceMode.Force: _accel += force / m; break;
                case ForceMode.Acceleration: _accel += force; break;
                case ForceMode.Impulse: linearVelocity += force / m; break;
                case ForceMode.VelocityChange: linearVelocity += force; break;
            }
        }

        private bool Frozen(int axis) => (constraints & (RigidbodyConstraints)(2 << axis)) != 0;
        private Vector3 Freeze(Vector3 v)
        {
            for (int a = 0; a < 3; a++) if (Frozen(a)) v[a] = 0f;
            return v;
        }

        internal void Step(float dt)
        {
            if (isKinematic) { _accel = Vector3.zero; return; }

            var accel = _accel + (useGravity ? Physics.gravity : Vector3.zero);
            _accel = Vector3.zero;
            var v = (_velocity + accel * dt) * (1f / (1f + linearDamping * dt));
            _velocity = Freeze(v);
            if (_velocity.sqrMagnitude > 0f) MoveTo(transform.position + _velocity * dt);
        }

        /// <summary>Moves the body, then pushes it out of overlapping solid colliders along the shallowest free axis.</summary>
        private void MoveTo(Vector3 target)
        {
            transform.position = target;
            if (!detectCollisions) return;
            var own = GetComponentsInChildren<Collider>().Where(c => c.enabled && !c.isTrigger).ToList();
            if (own.Count == 0) return;
            var others = Engine.FindAll<Collider>(false).Where(c => c.enabled && !c.isTrigger && !own.Contains(c) && c.attachedRigidbody != this).ToList();
            foreach (var mine in own)
                foreach (var other in others)
                {
                    var a = mine.bounds; var b = other.bounds;
                    if (!Physics.Overlap(a, b)) continue;
                    int axis = -1; float push = 0f;
                    for (int i = 0; i < 3; i++)
                    {
                        if (Frozen(i)) continue;
                        float up = b.max[i] - a.min[i], down = a.max[i] - b.min[i];
                        float p = up < down ? up : -down;
                        if (axis < 0 || Mathf.Abs(p) < Mathf.Abs(push)) { axis = i; push = p; }
                    }
                    if (axis < 0) continue;
                    var d = Vector3.zero; d[axis] = push;
                    transform.position += d;
                    if (_velocity[axis] * push < 0f) { var v = _velocity; v[axis] = 0f; _velocity = v; }
                }
        }
    }
}
