// Stand-in for the Kinematic Character Controller package (KinematicCharacterController): the mover
// that carries a kinematic rigidbody and measures its velocity from its movement.
using UnityEngine;

namespace KinematicCharacterController {
    [RequireComponent(typeof(Rigidbody))]
    public class PhysicsMover : MonoBehaviour {
        Vector3 lastPosition;

        public Vector3 Velocity { get; private set; }

        void OnEnable() {
            lastPosition = transform.position;
            Velocity = default;
        }

        void FixedUpdate() {
            Velocity = (transform.position - lastPosition) / Time.fixedDeltaTime;
            lastPosition = transform.position;
        }
    }
}
