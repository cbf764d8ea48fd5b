/*
 * Steers a hovering rigidbody from its controller's input, and only on the instance with
 * authority. Mouse yaw passed to AccumulateYaw piles up between physics steps and is spent once
 * per FixedUpdate; yaw that would push past maxYawSpeed is held in excessYaw and released later as
 * room allows. Each step then applies player or AI thrust, ground friction and, on request, a jump
 * whose force and torque the controller may alter or cancel.
 */
using System;
using UnityEngine;

namespace Magrider.Components
{
    [RequireComponent(typeof(Rigidbody))]
    public class MagriderThrust : MonoBehaviour
    {
        internal enum MoveType
        {
            None,
            Player,
            AI
        }

        [Header("Move")]
        public float friction;
        public float forwardsMult, boostMultMax, boostMultAccel;
        public float strafeMax, strafeAccel, strafeBoostMax, strafeBoostAccel;
        public float minThrustInput;
        public float ymult;

        [Header("Jump")]
        public float jumpTorque;
        public float jumpForce;
        public float maxJumpTorqueAngle;

        public float jumpForceAngle;
        public float jumpLookStrength;

        [Header("Mouse")]
        public float maxYawSpeed;
        public float minYawInput;
        public float maxLookAccel = 30;
        public float maxStoredYaw;
        public float excessYawDrag = 4;

        Rigidbody rigidbody;
        private float accumulatedYaw;
        private float excessYaw;

        MagriderController controller;

        float multMoveMax => controller.boosting ? boostMultMax : 1;
        float multMoveAccel => controller.boosting ? boostMultAccel : 1;
        float multStrafeMax => controller.boosting ? strafeBoostMax : strafeMax;
        float multStrafeAccel => controller.boosting ? strafeBoostAccel : strafeAccel;

        internal void Awake() {
            rigidbody = GetComponent<Rigidbody>();
            controller = GetComponent<MagriderController>();
            // Raised well above Unity's default cap of 7 rad/s so yaw and jump torques are not
            // clipped.
            rigidbody.maxAngularVelocity = 700;
        }

        private void FixedUpdate() {
            if (!controller.hasAuthority) return;

            //Look
            var look = ConsumeAccumulatedYaw();
            if (controller.allowedInput) {
                rigidbody.AddRelativeTorque(new Vector3(0, look, 0), ForceMode.VelocityChange);

                //Thrust
                SelectMoveInput();

                //friction
                if (controller.isGrounded) {
                    // Removes at most friction / 60 of speed per step, e.g. up to 0.5 m/s at
                    // friction 30; a slower body is stopped exactly, never reversed.
                    rigidbody.AddForce(Vector3.ClampMagnitude(-rigidbody.velocity, friction / 60f), ForceMode.VelocityChange);
                }

                //Jump
                if (controller.jumpDown) {
                    Jump();
                }
            }
        }

        private void SelectMoveInput() {
            MoveType type = controller.GetMoveInfo(out Vector3 move, out Vector3 lookDirection);
            switch (type) {
                default:
                case MoveType.None:
                    break;
                case MoveType.Player:
                    ApplyMoveInputPlayer(move, lookDirection);
                    break;
                case MoveType.AI:
                    ApplyMoveInputAI(move, lookDirection);
                    break;
            }
        }

        private void ApplyMoveInputPlayer(Vector3 rawMove, Vector3 forwards) {
            Vector3 velocity = rigidbody.velocity;

            float moveInput = Math.Clamp(rawMove.y, -1, 1);
            float strafeInput = Math.Clamp(rawMove.x, -1, 1);
            // The forwardsMult speed cap applies only to forward input above 0.5; reverse and
            // light forward input keep 1.
            float moveMax = moveInput > 0.5f ? forwardsMult : 1;

            Vector3 moveBase = CalcMoveThrust(velocity, moveInput * forwards, moveMax, 1);
            Vector3 strafeBase = CalcMoveThrust(velocity, strafeInput * transform.right, multStrafeMax, multStrafeAccel);

            moveBase.y *= ymult;
            Vector3 final = multMoveAccel * controller.acceleration * (moveBase + strafeBase);

            final.y *= ymult;
            // The forward part's vertical component ends up scaled by ymult squared (cubed when
            // airborne) and the strafe part's by ymult (squared when airborne); with ymult 0.5
            // grounded forward climb is quartered.
            if (!controller.isGrounded) final.y *= ymult;

            float y = final.y;

            // final + Project(velocity, final) - velocity is final minus the velocity across it,
            // so the thrust keeps its size but leans against sideways drift; the vertical part is
            // then restored unchanged.
            final = final.magnitude * (final + Vector3.Project(velocity, final) - velocity).normalized;
            final.y = y;

            rigidbody.AddForce(final, ForceMode.Acceleration);
        }

        /// <summary>
        /// Input already pointing along the velocity is cut by its share of the cap maxSpeed ×
        /// multMoveMax × maxMult, but by no more than minThrustInput: dot 10, cap 20 and
        /// minThrustInput 0.8 leave 0.5 of the input. Opposing input passes at full strength.
        /// </summary>
        private Vector3 CalcMoveThrust(Vector3 velocity, Vector3 input, float maxMult, float accelMult) {
            float dot = Vector3.Dot(input, velocity);
            if (dot > 0) {
                input *= 1 - Mathf.Min(dot / controller.maxSpeed / multMoveMax / maxMult, minThrustInput);
            }

            return accelMult * input;
        }

        private void ApplyMoveInputAI(Vector3 moveDirection, Vector3 lookDirection) {
            Vector3 forward = transform.forward;
            Vector3 crossVec = Vector3.Cross(forward, lookDirection);
            float aVel = Mathf.Min(Mathf.Asin(crossVec.magnitude), 0.005f);
            // For unit vectors the cross magnitude is the sine of the angle between them; the turn
            // is capped at 0.005 rad per step and made a rate by dividing by the step time.
            Vector3 aVelDesired = crossVec.normalized * aVel / Time.deltaTime;

            var rot = transform.rotation * rigidbody.inertiaTensorRotation;
            // Rotates the rate into the principal-axes frame, scales each axis by its inertia and
            // rotates back, giving the impulse that reaches that rate.
            var torque = rot * Vector3.Scale(rigidbody.inertiaTensor, (Quaternion.Inverse(rot) * aVelDesired));

            //Damper
            rigidbody.AddTorque(torque - rigidbody.mass / 7 * rigidbody.angularVelocity, ForceMode.Impulse);

            //Fix jumping
            float uprightAngle = Vector3.Angle(Vector3.up, transform.up);
            // Tilted more than 70° from world up, the AI jumps, and the jump torque works to right
            // it.
            if (uprightAngle > 70) Jump();

            rigidbody.AddForce(multMoveMax * multMoveMax * controller.acceleration * Vector3.ProjectOnPlane(moveDirection, transform.up), ForceMode.Acceleration);
        }
        internal struct JumpParams
        {
            internal float force;
            internal float torque;
        }
        private void Jump() {
            JumpParams jump = new JumpParams {
                force = jumpForce,
                torque = jumpTorque
            };

            // ModifyJumpParams can change force and torque through the ref, and a false return
            // cancels the jump.
            if (!controller.ModifyJumpParams(ref jump)) return;

            //Jump vertical
            rigidbody.AddForce(jump.force * Vector3.up, ForceMode.Acceleration);

            //Rotate to orientation
            Vector3 torque = CalcJumpTorque();

            torque *= 2 * rigidbody.mass * jump.torque;
            rigidbody.AddRelativeTorque(torque, ForceMode.Force);
        }

        private Vector3 CalcJumpTorque() {
            var camTransform = controller.camTransform;
            //Subtle upwards motion with look if already not close to upright
            Vector3 CalcLook = GetTorque(camTransform.forward, camTransform.up.y > 0 ? Vector3.up : Vector3.down);
            CalcLook.x *= jumpLookStrength;
            // Only the pitch part of the look torque is kept and weighted; roll is dropped here
            // and yaw inside GetTorque.
            CalcLook.z = 0;

            Vector3 CalcMove = GetTorque(transform.forward, Vector3.up);

            return CalcLook + CalcMove;

            // Relative rotation to the target, negated when w < 0 so ToAngleAxis takes the short
            // way; the axis is made local without its yaw part and the angle capped at
            // maxJumpTorqueAngle, then halved in radians: 90° with cap 60 gives about 0.52.
            Vector3 GetTorque(Vector3 lookat, Vector3 up) {
                Quaternion q = Quaternion.LookRotation(lookat, up) * Quaternion.Inverse(transform.rotation);

                if (q.w < 0) {
                    for (int i = 0; i < 4; i++)
                        q[i] *= -1;
                }
                q.ToAngleAxis(out float angle, out Vector3 axis);

                axis = transform.InverseTransformVector(axis);
                axis.y = 0;

                return Mathf.Deg2Rad / 2f * Mathf.Min(angle, maxJumpTorqueAngle) * axis;
            }
        }

        internal float JumpMult() {
            float t = Vector3.Angle(transform.up, Vector3.up);
            if (t <= jumpForceAngle) return 1;
            // Above jumpForceAngle of tilt the result rises linearly to 2 when upside down:
            // jumpForceAngle 60 and tilt 120 give 1.5.
            return (t - jumpForceAngle) / (180f - jumpForceAngle) + 1;
        }

        internal void AccumulateYaw(float mouseYaw) {
            float f = mouseYaw;

            float yaw = transform.InverseTransformDirection(rigidbody.angularVelocity).y + accumulatedYaw;
            if (f * excessYaw < 0) excessYaw = 0;

            if (f * yaw > 0 && (f + yaw) * (f + yaw) > maxYawSpeed * maxYawSpeed) {
                // Input that would push the rate past maxYawSpeed keeps only a fraction in
                // [minYawInput, 1] and stores the rest: maxYawSpeed 10, yaw 8, f 4, minYawInput
                // 0.1 give mult 0.525, so 2.1 applies now and 1.9 is stored.
                float mult = Math.Clamp((maxYawSpeed - Math.Abs(yaw) + minYawInput) / Math.Abs(f), minYawInput, 1);
                excessYaw = Math.Clamp(excessYaw + f * (1 - mult), -maxStoredYaw * maxYawSpeed, maxStoredYaw * maxYawSpeed);
                f *= mult;
            }

            accumulatedYaw += f;
        }

        private float ConsumeAccumulatedYaw() {
            float yaw = transform.InverseTransformDirection(rigidbody.angularVelocity).y + accumulatedYaw;

            float eyaw = excessYaw;
            if ((eyaw + yaw) * (eyaw + yaw) > maxYawSpeed * maxYawSpeed) {
                // Stored excess is released only as far as keeps the rate within maxYawSpeed; the
                // rest decays by excessYawDrag × step time per step, e.g. 8% at 4 and 0.02 s.
                float mult = Math.Clamp((maxYawSpeed - Math.Abs(yaw)) / Math.Abs(eyaw), 0, 1);
                eyaw *= mult;
            }
            excessYaw -= eyaw;
            excessYaw *= 1 - excessYawDrag * Time.deltaTime;

            yaw = accumulatedYaw + eyaw;
            accumulatedYaw = 0;

            float maxAccel = maxLookAccel * Time.deltaTime;
            // Clamped to maxLookAccel × step time, 0.6 at 30 and 0.02 s; anything beyond is lost
            // because the queue was already reset.
            return Math.Clamp(yaw, -maxAccel, maxAccel);
        }

        internal void ClearVelocity() {
            rigidbody.angularVelocity = rigidbody.velocity = default;
            // Queued and stored yaw are cleared too, so none is applied after the stop.
            accumulatedYaw = excessYaw = 0;
        }
    }

}
