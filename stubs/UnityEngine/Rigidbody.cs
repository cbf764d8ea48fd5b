// Stand-in for Unity's Rigidbody (UnityEngine): forces change the velocity at once by their
// ForceMode; the engine loop applies gravity and drag and moves the body; sweeps test its box
// colliders against the others.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public class Rigidbody : Component {
        Vector3? inertia;

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float maxAngularVelocity { get; set; } = 7;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public Vector3 centerOfMass { get; set; }
        public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;
        public Vector3 inertiaTensor {
            // With no tensor set, this stub gives the mass on each axis; Unity works the tensor
            // out from the attached colliders.
            get => inertia ?? mass * Vector3.one;
            set => inertia = value;
        }

        public Vector3 position {
            get => transform.position;
            set => transform.position = value;
        }
        public Quaternion rotation {
            get => transform.rotation;
            set => transform.rotation = value;
        }
        public Vector3 worldCenterOfMass => position + rotation * centerOfMass;

        /// <summary>
        /// This stub moves the body at once; Unity applies MovePosition during the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector3 position) => this.position = position;
        public void MoveRotation(Quaternion rotation) => this.rotation = rotation;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
            if(isKinematic) return;
            // Velocity changes at once here, so a read right after the call already sees it; Unity
            // gathers forces and applies them in the next physics step.
            velocity += Change(force, mode, mass);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) {
            if(isKinematic) return;
            if(mode == ForceMode.Force || mode == ForceMode.Impulse) {
                // through the inertia tensor, in its principal frame
                var frame = rotation * inertiaTensorRotation;
                var local = Quaternion.Inverse(frame) * torque;
                var tensor = inertiaTensor;
                torque = frame * new Vector3(local.x / tensor.x, local.y / tensor.y, local.z / tensor.z);
            }
            angularVelocity += Change(torque, mode, 1);
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(rotation * torque, mode);

        static Vector3 Change(Vector3 force, ForceMode mode, float mass) {
            switch(mode) {
                case ForceMode.Force: return force / mass * Time.fixedDeltaTime;
                case ForceMode.Acceleration: return force * Time.fixedDeltaTime;
                case ForceMode.Impulse: return force / mass;
                default: return force;
            }
        }

        internal void Integrate(float dt) {
            if(isKinematic) return;
            if(useGravity) velocity += Physics.gravity * dt;
            velocity *= Math.Max(0, 1 - drag * dt);
            angularVelocity = Vector3.ClampMagnitude(angularVelocity * Math.Max(0, 1 - angularDrag * dt), maxAngularVelocity);
            position += velocity * dt;
            float speed = angularVelocity.magnitude;
            if(speed > 0) rotation = (Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, angularVelocity) * rotation).normalized;
        }

        public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float maxDistance, QueryTriggerInteraction queryTriggerInteraction) {
            var hits = SweepTestAll(direction, maxDistance, queryTriggerInteraction);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        /// <summary>Moves this body's boxes along the direction and reports every other box they meet.</summary>
        public RaycastHit[] SweepTestAll(Vector3 direction, float maxDistance, QueryTriggerInteraction queryTriggerInteraction) {
            var own = gameObject.GetComponentsInChildren<BoxCollider>(false);
            var hits = new List<RaycastHit>();
            foreach(var box in own) {
                box.GetBox(out var min, out var max);
                var half = (max - min) / 2;
                foreach(var other in Physics.Colliders(~0, queryTriggerInteraction)) {
                    if(other.attachedRigidbody == this) continue;
                    other.GetBox(out var omin, out var omax);
                    if(Physics.RayBox((min + max) / 2, direction.normalized, omin - half, omax + half, out float distance) && distance <= maxDistance) {
                        hits.Add(new RaycastHit { collider = other, distance = distance, point = (min + max) / 2 + direction.normalized * distance });
                    }
                }
            }
            return hits.ToArray();
        }
    }
}
