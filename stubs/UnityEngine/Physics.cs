// Stand-in for Unity's physics queries (UnityEngine): Collider, BoxCollider, MeshCollider,
// Physics, Ray, RaycastHit, LayerMask, Collision. Colliders are boxes (a BoxCollider's centre and
// size in its object's frame); rays test the box turned with its object, while overlaps, sweeps and
// ClosestPoint use the world-aligned box that encloses it; no collision solving.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>The box of this collider in its object's frame; a collider without a size is a point at its object.</summary>
        internal virtual void GetLocalBox(out Vector3 min, out Vector3 max) => min = max = Vector3.zero;

        /// <summary>The world-aligned box that encloses this collider's box turned with its object.</summary>
        internal void GetBox(out Vector3 min, out Vector3 max) {
            GetLocalBox(out var localMin, out var localMax);
            var rotation = transform.rotation;
            var center = transform.position + rotation * ((localMin + localMax) / 2);
            var extent = Vector3.zero;
            for(int axis = 0; axis < 3; axis++) {
                var edge = Vector3.zero;
                edge[axis] = (localMax[axis] - localMin[axis]) / 2;
                edge = rotation * edge;
                extent += new Vector3(Mathf.Abs(edge.x), Mathf.Abs(edge.y), Mathf.Abs(edge.z));
            }
            min = center - extent;
            max = center + extent;
        }

        /// <summary>A ray against this collider's turned box: the ray is taken into the box's frame and the normal turned back.</summary>
        internal bool Raycast(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal) {
            var rotation = transform.rotation;
            var inverse = Quaternion.Inverse(rotation);
            GetLocalBox(out var min, out var max);
            var hit = Physics.RayBox(inverse * (origin - transform.position), inverse * direction, min, max, out distance, out normal);
            normal = rotation * normal;
            return hit;
        }

        public Vector3 ClosestPoint(Vector3 position) {
            GetBox(out var min, out var max);
            return Vector3.Min(Vector3.Max(position, min), max);
        }
    }

    public class BoxCollider : Collider {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override void GetLocalBox(out Vector3 min, out Vector3 max) {
            min = center - size / 2;
            max = center + size / 2;
        }
    }

    /// <summary>
    /// Has no shape of its own here, so it counts as a point at its object, while Unity tests
    /// against its mesh.
    /// </summary>
    public class MeshCollider : Collider { }

    public struct LayerMask {
        public int value { get; set; }
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct Ray {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Ray(Vector3 origin, Vector3 direction) {
            this.origin = origin;
            this.direction = direction.normalized;
        }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit {
        Collider hitCollider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider {
            get => hitCollider;
            set {
                hitCollider = value;
                colliderInstanceID = value ? value.GetInstanceID() : 0;
            }
        }
        /// <summary>0 when the ray hit nothing.</summary>
        public int colliderInstanceID { get; private set; }
        /// <summary>
        /// Always the collider's own transform here; Unity gives the attached rigidbody's transform
        /// when the collider has one.
        /// </summary>
        public Transform transform => collider ? collider.transform : null;
    }

    public static class Physics {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        /// <summary>Transforms and colliders are never out of step here.</summary>
        public static void SyncTransforms() { }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            hitInfo = default;
            direction = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach(var collider in Colliders(layerMask, queryTriggerInteraction)) {
                if(collider.Raycast(origin, direction, out float distance, out var normal) && distance <= best) {
                    best = distance;
                    found = true;
                    hitInfo = new RaycastHit { collider = collider, distance = distance, point = origin + direction * distance, normal = normal };
                }
            }
            return found;
        }

        internal static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            GameObject.all.ToList().Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
                .SelectMany(g => g.components.OfType<Collider>())
                .Where(c => c.enabled && !(c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore));

        internal static bool RayBox(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, out float distance) =>
            RayBox(origin, direction, min, max, out distance, out _);

        /// <summary>Slab test; a ray that starts inside or on the box does not hit it, as in Unity.</summary>
        internal static bool RayBox(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, out float distance, out Vector3 normal) {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            normal = default;
            for(int axis = 0; axis < 3; axis++) {
                if(Math.Abs(direction[axis]) < 1e-9f) {
                    if(origin[axis] < min[axis] || origin[axis] > max[axis]) { distance = 0; return false; }
                    continue;
                }
                float t1 = (min[axis] - origin[axis]) / direction[axis];
                float t2 = (max[axis] - origin[axis]) / direction[axis];
                if(t1 > t2) (t1, t2) = (t2, t1);
                if(t1 > near) {
                    near = t1;
                    normal = default;
                    normal[axis] = -Math.Sign(direction[axis]);
                }
                far = Math.Min(far, t2);
            }
            distance = near;
            return near <= far && near > 0;
        }
    }

    public struct ContactPoint {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
    }

    /// <summary>A contact, as the host's part hands it to OnCollisionEnter.</summary>
    public class Collision {
        readonly ContactPoint[] contacts;
        public Collision(Collider collider, Vector3 relativeVelocity, Vector3 impulse, params ContactPoint[] contacts) {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
            this.impulse = impulse;
            this.contacts = contacts;
        }
        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public Vector3 relativeVelocity { get; }
        public Vector3 impulse { get; }
        public int contactCount => contacts.Length;
        public ContactPoint GetContact(int index) => contacts[index];
    }
}
