/*
 * Animates the cannon and fuel knobs each frame. Pitch follows the controller's camera pitch for
 * the body targeted by the first camera rig, and the aim direction for any other body. FiredShot
 * gives the recoil and barrel roll an initial velocity, which a constant deceleration then brings
 * back to rest, with timing shortened by attack speed. SetKnobDepression slides both knobs
 * according to the fuel fraction.
 */
using RoR2;
using UnityEngine;

namespace Magrider.Components
{
    internal class MagriderAnimator : MonoBehaviour
    {
        /// <summary>
        /// Each shot rolls the barrel one full turn over 1.5 seconds and kicks the pitch back 1.3
        /// degrees over 0.1 seconds, at attack speed 1.
        /// </summary>
        const float rollTime = 1.5f;
        const float rollDistance = 360f;

        const float recoilTime = 0.1f;
        const float recoilDistance = 1.3f;

        const float knobDelta = 0.175f;

        /// <summary>
        /// Rest local positions; knob offsets are applied from these.
        /// </summary>
        static readonly Vector3 knobLOrig = new Vector3(-0.385f, 1.992f,  -0.569f);
        static readonly Vector3 knobROrig = new Vector3(-0.386f, -1.992f, -0.569f);

        InputBankTest inputBank;

        MagriderController controller;
        internal CharacterBody characterBody;

        internal Transform barrelExit;

        Transform cannonPitch;
        Transform cannonRoll;

        Transform knobL;
        Transform knobR;

        float rollAngle;
        float rollVelocity;

        float depression;

        float recoil;
        float recoilVelocity;

        void Awake() {
            inputBank = GetComponent<InputBankTest>();
            controller = GetComponent<MagriderController>();
            characterBody = GetComponent<CharacterBody>();
            ChildLocator childLocator = GetComponent<ModelLocator>().modelTransform.GetComponent<ChildLocator>();
            cannonPitch = childLocator.FindChild("CannonPitch");
            cannonRoll = childLocator.FindChild("BarrelAction");
            barrelExit = childLocator.FindChild("BarrelExit");
            knobL = childLocator.FindChild("KnobL");
            knobR = childLocator.FindChild("KnobR");
        }

        void Update() {
            float pitch;
            // The body viewed by the first camera rig takes the controller's pitch; any other body
            // computes the pitch from its aim direction about its right axis.
            if (CameraRigController.instancesList.Count > 0 && characterBody == CameraRigController.instancesList[0].targetBody) {
                pitch = controller.cameraPitch;
            } else {
                pitch = Vector3.SignedAngle(transform.forward, inputBank.aimDirection, transform.right);
            }
            cannonPitch.localRotation = Quaternion.Euler(pitch - recoil, 0, 0);
            recoil += recoilVelocity * Time.deltaTime;
            // While recoil is positive, its velocity keeps falling, so recoil rises and then
            // returns. Once it reaches zero or below, both values reset so the barrel settles
            // exactly at rest.
            if (recoil > 0) {
                recoilVelocity -= CycleAcceleration(recoilTime, recoilDistance) * Time.deltaTime;
            } else {
                recoil = 0;
                recoilVelocity = 0;
            }

            // Roll is integrated only while velocity is positive, and velocity is clamped so it
            // never goes negative.
            if (rollVelocity > 0) {
                rollAngle += rollVelocity * Time.deltaTime;
                rollVelocity = Mathf.Max(rollVelocity - CycleAcceleration(rollTime, rollDistance) * Time.deltaTime, 0);

                // Wraps after a full turn so the snap check below sees angles between 0 and 360.
                if (rollAngle > rollDistance) {
                    rollAngle -= rollDistance;
                }

                // Near standstill, an angle within 6 degrees of a full turn snaps to 0.
                if (rollVelocity < 4) {
                    if (rollAngle < 6 || (rollAngle > (360 - 6))) {
                        rollAngle = 0;
                    }
                }
                cannonRoll.localRotation = Quaternion.Euler(0, -rollAngle, 0);
            }
        }

        public void FiredShot(float impulseMultiplier) {
            // With deceleration a = 2D / T², a start speed of a * T covers exactly D before
            // stopping. Half a fixed step is taken off for discrete integration. For the roll at
            // attack speed 1: a = 720 / 2.25 = 320 degrees/s², giving about 480 degrees/s.
            rollVelocity += CycleAcceleration(rollTime, rollDistance) * (CycleTime(rollTime) - Time.fixedDeltaTime / 2) * impulseMultiplier;
            recoilVelocity += CycleAcceleration(recoilTime, recoilDistance) * (CycleTime(recoilTime) - Time.fixedDeltaTime / 2) * impulseMultiplier;
        }

        public void SetKnobDepression(float fillPortion) {
            // The target runs from -1 at empty to 0 at full. Depression moves toward it by at most
            // 5 units per second of fixed step.
            depression = Mathf.MoveTowards(depression, fillPortion - 1, 5 * Time.fixedDeltaTime);
            // At full depression each knob shifts 0.175 units along its own rotated x axis.
            knobL.localPosition = knobLOrig - knobL.localRotation * (knobDelta * depression * Vector3.right);
            knobR.localPosition = knobROrig - knobR.localRotation * (knobDelta * depression * Vector3.right);
        }

        private float CycleAcceleration(float totalTime, float totalDistance) {
            float cycleTime = CycleTime(totalTime);
            return 2 * totalDistance / cycleTime / cycleTime;
        }

        private float CycleTime(float totalTime) {
            // For example, attack speed 2 divides the time by 2^0.75 ≈ 1.68, so a 1.5-second roll
            // takes about 0.89 seconds.
            return totalTime / Mathf.Pow(characterBody.attackSpeed, 0.75f);
        }
    }
}
