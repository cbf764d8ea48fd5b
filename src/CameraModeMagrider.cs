using RoR2;
using UnityEngine;
using Magrider.Components;
using RoR2.CameraModes;

namespace Magrider
{
    // game uses custom camera for exiting mode, so have to redefine it ourselves
    // will mostly copy the default player camera with modifications
    class CameraModeMagrider : CameraModePlayerBasic
    {
        // the main camera instances
        internal static readonly CameraModeMagrider playerCamera = new CameraModeMagrider { isSpectatorMode = false };
        internal static readonly CameraModeMagrider spectatorCamera = new CameraModeMagrider { isSpectatorMode = true };

        // this just controls mouse torque direction I think. at 0.5 it's 90/-90 deg for some reason, so original camera seems to not mix pitch/yaw well when going off 0/180/-180 deg
        // Pitch limit is thus based on original min/max pitch : 90deg + 40deg (both directions). clamped from current Magrider pitch though so may be more
        internal const float CamMaxPitch = 40f;

        /// <summary>
        /// Takes over only when the target is viewer-controlled and carries a MagriderThrust;
        /// anything else gets the base behaviour unchanged. Horizontal mouse input turns the tank
        /// through AccumulateYaw instead of turning the camera, and vertical input goes into
        /// pitchYaw.pitch.
        /// </summary>
        public override void ApplyLookInputInternal(object rawInstanceData, in CameraModeBase.CameraModeContext context, in CameraModeBase.ApplyLookInputArgs input)
        {
            // only add magrider rotations if both conditions from base set are true, else do base
            if (!context.targetInfo.isViewerControlled || !context.targetInfo.target
                || !context.targetInfo.target.TryGetComponent(out MagriderThrust thrust))
            {
                base.ApplyLookInputInternal(rawInstanceData, in context, in input);
                return;
            }

            var data = (InstanceData)rawInstanceData;

            // yaw offset at 1/27th sensitivty
            thrust.AccumulateYaw((1f / 27f) * (float)Config.mouseMult * input.lookInput.x);

            // original yaw is a -180/180 clamped rotation, but we need a rotation that can go past 180 if we want to apply camera mouse rotations
            var quat = thrust.transform.rotation;
            // For a pure 90 degree turn about the local X axis, quat (0.707, 0, 0, 0.707), this
            // gives atan2(1, 0) = 90; the identity rotation gives atan2(0, 1) = 0. Atan2 keeps the
            // result in -180..180.
            var rotationYaw = Mathf.Rad2Deg * Mathf.Atan2(2.0f * (quat.x * quat.w - quat.y * quat.z), 1.0f - 2.0f * (quat.x * quat.x + quat.z * quat.z));

            // mod pitch rotates setup has to be done independent of ship, and is then incremented with the above, clamped with pitch max
            data.pitchYaw.pitch = Mathf.Clamp(
                data.pitchYaw.pitch - input.lookInput.y,
                rotationYaw - CamMaxPitch,
                rotationYaw + CamMaxPitch
            );

            // sanity network check
            if (context.targetInfo.networkedViewAngles && context.targetInfo.networkedViewAngles.hasEffectiveAuthority)
            {
                // Written only where this client has authority over the view angles, so copies
                // controlled elsewhere keep their networked values.
                context.targetInfo.networkedViewAngles.viewAngles = data.pitchYaw;
            }
        }

        /// <summary>
        /// Builds the camera from the tank's rotation, so roll is kept unless the third person
        /// option strips it. It adds pitch relative to the tank, shortens the distance by pitch,
        /// then limits it by raycasts.
        /// </summary>
        public override void UpdateInternal(object rawInstanceData, in CameraModeBase.CameraModeContext context, out CameraModeBase.UpdateResult result)
        {
            // Cached objects. CameraRig shenanigans, target, rawData, targetParams, previousRotation, and actingPosition variables!
            var rig = context.cameraInfo.cameraRigController;
            var data = (InstanceData)rawInstanceData;
            var targetParams = context.targetInfo.targetParams;
            // Kept as the result when there is no target, so the camera holds last frame's
            // rotation and position.
            var rotation = context.cameraInfo.previousCameraState.rotation; // this is the original one modded for the roll
            var actingPosition = context.cameraInfo.previousCameraState.position;

            // Original game code for figuring out target values
            // CharacterCameraParamsData is a nested set of values set on a component attached to object
            // targetParams: value is current cameraparamsdata, or basic is "not aiming", which includes esc/pause menu etc
            var characterCameraParamsData = CharacterCameraParamsData.basic;
            characterCameraParamsData.fov = data.neutralFov;
            Vector2 recoil = Vector2.zero;
            bool isFirstPerson;
            float fov;
            // target stuff setting/transition, lookin at target params for screensus
            if (targetParams)
            {
                // if targetParams exists, blend target camera params and current camera params 1:1
                CharacterCameraParamsData.Blend(ref targetParams.currentCameraParamsData, ref characterCameraParamsData, 1f);
                fov = characterCameraParamsData.fov.value;
                recoil = targetParams.recoil;
                isFirstPerson = targetParams.currentCameraParamsData.isFirstPerson.value;
            }
            else
            {
                // if !targetParams, set fov to base fov and first person to false
                fov = context.cameraInfo.baseFov;
                isFirstPerson = false;
            }
            // Code for the main camera movement, seems to be a hardcoded decay (0.2sec) based transition for fov
            // fov isn't touched otherwise, but since we modify the rotation of the base camera later, idk if the old rotation will still line-up well, it does for the pitch/yaw camera turns at least

            data.neutralFov = Mathf.SmoothDamp(data.neutralFov, fov, ref data.neutralFovVelocity, 0.2f, Mathf.Infinity, Time.deltaTime);

            // Setup the original rotation of the camera we nabbed from cameraInfo for modification
            var pitch = data.pitchYaw.pitch;
            // Recoil is added to this local copy only; data.pitchYaw is left alone, so recoil
            // never builds up across frames.
            pitch += recoil.y;

            // pivot position, adjusted for the magrider
            var pivotPosition = MagCalculatePivotPosition(in context, isFirstPerson);

            // the magrider stuff
            var target = context.targetInfo.target;
            
            // sanity check again, default cam has this check too so... 
            if (target)
            {
                // we need this part of the original rotation that was rotated onto a non-standard yaw, undo it
                var quat = target.transform.rotation;
                // Recomputed from the current rotation every frame, so the pitch offset below
                // always matches the tank's rotation this frame.
                var rotationYaw = Mathf.Rad2Deg * Mathf.Atan2(2.0f * (quat.x * quat.w - quat.y * quat.z), 1.0f - 2.0f * (quat.x * quat.x + quat.z * quat.z));

                // Old functions does rawrotation * quaternion.euler(pitch...), we modify the rotation rendertime by rolling the rotation
                // remember euler angles are done in the order of z/y/x maybe? either way the ship rotation carries the roll, and rotating it like this allows setting pitch
                rotation = quat * Quaternion.Euler(pitch - rotationYaw, 0f, 0f);

                // Use the magrider roll for TP camera optionally
                if (!isFirstPerson && !(bool)Config.tpCameraRotate)
                {
                    // cut off roll but still need pitch
                    rotation = Quaternion.LookRotation(rotation * Vector3.forward, Vector3.up);
                }

                // Set the TP vs magrider pitch, add last yaw tick as well so it doesn't affect rendered roll ever
                if(target.TryGetComponent(out MagriderController controller))
                {
                    // Gets the same offset used to build the rotation, recoil included. With pitch
                    // 30 and rotationYaw 10 this is 20.
                    controller.cameraPitch = pitch - rotationYaw;
                }

                // raycast affecting distance setup LAST
                if (!isFirstPerson)
                {
                    // Rotated by the final rotation, so when roll is kept the camera offset rolls
                    // with the tank.
                    var idealLocalCameraPos = rotation * characterCameraParamsData.idealLocalCameraPos.value;
                    var currentCameraDistance = idealLocalCameraPos.magnitude;

                    // this function distorts distance by the pitch - 90 deg up/down, and 0deg to the "sides", thus depends on the suspension settings, multiplies by the dot product of the local camera point by the orientation of the player? with a max of 1
                    // defaults at 90/-90deg to ldcp/4.

                    // (1 + Mathf.Clamp(data.pitchYaw.pitch, -90f, 90f) / -90f ) * 0.5f gets a range of 0 -/+90 deg, converted to 0/45/90 deg
                    // this means < 45deg pitch up is 1 - that
                    // while the camera approaches 90 deg upwards, we get the shorting effect
                    var pitchAngle = (1f + Mathf.Clamp(data.pitchYaw.pitch, -90f, 90f) / -90f) * 0.5f;
                    // 0 * 0 = 0, so on higher pitch levels we approach the same as first cam, if setting below 90deg there is a recoil effect pushing you stronger in pitch
                    currentCameraDistance *= Mathf.Sqrt(1f - pitchAngle);

                    // deadzone so no inversion of direction caused by rounding issues
                    var deadzone = 0.25f;
                    // The shortening uses the stored pitch without recoil. Pitch 0 gives
                    // pitchAngle 0.5 and a factor of sqrt(0.5), about 0.71. Pitch 90 gives a
                    // factor of 1. Pitch -90 gives 0, so the distance would be 0 and is raised to
                    // 0.25 here.
                    if (currentCameraDistance < deadzone)
                    {
                        currentCameraDistance = deadzone;
                    }

                    // The cushion is 0.01 below wallCushion, so the camera stops slightly further
                    // from geometry than the pivot raycast does.
                    var maxRaycastLength = rig.Raycast(new Ray(pivotPosition, idealLocalCameraPos), currentCameraDistance, characterCameraParamsData.wallCushion.value - 0.01f);
                    // Moving in is applied at once and the velocity is cleared, so the camera
                    // never lags behind a wall. Only moving back out is smoothed.
                    if (data.currentCameraDistance >= maxRaycastLength)
                    {
                        data.currentCameraDistance = maxRaycastLength;
                        data.cameraDistanceVelocity = 0f;
                    }
                    else
                    {
                        // set these for the original function last in this small section
                        data.currentCameraDistance = Mathf.SmoothDamp(data.currentCameraDistance, maxRaycastLength, ref data.cameraDistanceVelocity, 0.2f);
                    }

                    // Unity normalizes a zero vector to zero, so a zero ideal offset leaves the
                    // camera on the pivot.
                    actingPosition = pivotPosition + idealLocalCameraPos.normalized * data.currentCameraDistance;
                }
                else
                {
                    // if firstPerson, copies the pivot position
                    actingPosition = pivotPosition;
                }
            }

            // then copies over the modified camera stuff for player controlled stuff, and sets basically the base game camera's CameraInfo object
            // original unmodified is just = basic camera info args
            result.cameraState.position = actingPosition;
            result.cameraState.rotation = rotation;
            result.cameraState.fov = fov;

            // set all other extra camerainfo stuff to default or first-person vars
            result.showSprintParticles = false;
            result.firstPersonTarget = null;
            result.showDisabledSkillsParticles = context.targetInfo.skillsAreDisabled;
            result.showSecondaryElectricityParticles = context.targetInfo.showSecondaryElectricity;
            result.lastCrosshairHurtBox = data.lastCrosshairHurtBox;
            // the crosshair gets its raycast start from the pivot position
            base.UpdateCrosshair(rawInstanceData, in context, ref result.cameraState, ref pivotPosition, out result.crosshairWorldPosition);
        }

        // Pivot setup run separately - target has to be the rotated position though for pitch/yaw changes, so have to separate script out
        private static Vector3 MagCalculatePivotPosition(in CameraModeBase.CameraModeContext context, bool firstPerson)
        {
            // Original stuff, get stuff like the gameobject with our components
            var rig = context.cameraInfo.cameraRigController;
            var targetParams = context.targetInfo.targetParams;
            // Without targetParams the pivot falls back to last frame's camera position.
            Vector3 result = context.cameraInfo.previousCameraState.position;

            // sanity
            if (targetParams)
            {
                // This branch reads context.targetInfo.target's transform, so a target has to be
                // present whenever targetParams is.
                var transform = targetParams.transform;
                Vector3 vector = transform.position;

                // the vertical offset is rotated by the ship's rotation instead of the pivot transform
                Vector3 vector2 = context.targetInfo.target.transform.rotation * new Vector3(0f, targetParams.currentCameraParamsData.pivotVerticalOffset.value, 0f);
                //  prevents the TP camera from going "into" the ragdoll visually, stops in place when vertically in front of Magrider
                if (!firstPerson && !(bool)Config.tpCameraRotate && vector2.y < 0.5f)
                {
                    // 50cm ontop of ship
                    vector2.y = 0.5f;
                }

                // The pivot transform wins when present, else the body's own position; the rotated
                // vertical offset is added in both cases.
                Vector3 target = (targetParams.cameraPivotTransform ? targetParams.cameraPivotTransform.position : vector) + vector2;
                // I think the raycast is to prevent single wall stuff? can't remember
                if (targetParams.dontRaycastToPivot)
                {
                    result = target;
                }
                else
                {
                    Vector3 vector3 = target - vector;
                    float magnitude = vector3.magnitude;
                    Ray ray = new Ray(vector, vector3);
                    // Casts from the body to the pivot and stops short of geometry by wallCushion,
                    // so the pivot cannot end up on the far side of a wall.
                    float num = rig.Raycast(ray, magnitude, targetParams.currentCameraParamsData.wallCushion.value);
                    result = ray.GetPoint(num);
                }
            }
            return result;
        }

        public override void CollectLookInputInternal(object rawInstanceData, in CameraModeBase.CameraModeContext context, out CameraModeBase.CollectLookInputResult output)
        {
            base.CollectLookInputInternal(rawInstanceData, in context, out output);
            // Runs after the base has collected input, so it doubles the value the base already
            // slowed.
            if (CameraRigController.enableSprintSensitivitySlowdown.value && context.targetInfo.isSprinting) // undo the game's sprint sensitivity slowdown setting when sprinting
            {
                output.lookInput *= 2f;
            }
        }
    }
}
