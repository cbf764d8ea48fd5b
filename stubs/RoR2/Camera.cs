// Stand-in for the game's camera (RoR2, RoR2.CameraModes): the camera rig that each frame picks a
// camera mode for its target, collects and applies look input and places itself where the mode
// says; the game's own player camera; camera target params with their overrides.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MonoMod.RuntimeDetour;
using RoR2.CameraModes;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2 {
    public struct PitchYawPair {
        public float pitch, yaw;
        public PitchYawPair(float pitch, float yaw) { this.pitch = pitch; this.yaw = yaw; }
    }

    public struct CameraState {
        public Vector3 position;
        public Quaternion rotation;
        public float fov;
    }

    public struct BlendableFloat {
        public float value, alpha;
        public static implicit operator BlendableFloat(float value) => new BlendableFloat { value = value, alpha = 1 };
    }

    public struct BlendableVector3 {
        public Vector3 value;
        public float alpha;
        public static implicit operator BlendableVector3(Vector3 value) => new BlendableVector3 { value = value, alpha = 1 };
    }

    public struct BlendableBool {
        public bool value;
        public float alpha;
        public static implicit operator BlendableBool(bool value) => new BlendableBool { value = value, alpha = 1 };
    }

    public struct CharacterCameraParamsData {
        public BlendableFloat minPitch, maxPitch, wallCushion, pivotVerticalOffset, fov;
        public BlendableVector3 idealLocalCameraPos;
        public BlendableBool isFirstPerson;

        public static readonly CharacterCameraParamsData basic = new CharacterCameraParamsData {
            minPitch = -70f, maxPitch = 70f, wallCushion = 0.1f, pivotVerticalOffset = 1.6f, fov = 60f,
            idealLocalCameraPos = new Vector3(0, 0, -5), isFirstPerson = false,
        };

        /// <summary>Moves each value of dest toward src's by alpha times src's own weight for it.</summary>
        public static void Blend(ref CharacterCameraParamsData src, ref CharacterCameraParamsData dest, float alpha) {
            Blend(src.minPitch, ref dest.minPitch, alpha);
            Blend(src.maxPitch, ref dest.maxPitch, alpha);
            Blend(src.wallCushion, ref dest.wallCushion, alpha);
            Blend(src.pivotVerticalOffset, ref dest.pivotVerticalOffset, alpha);
            Blend(src.fov, ref dest.fov, alpha);
            float t = alpha * src.idealLocalCameraPos.alpha;
            dest.idealLocalCameraPos.value = Vector3.Lerp(dest.idealLocalCameraPos.value, src.idealLocalCameraPos.value, t);
            if(alpha * src.isFirstPerson.alpha >= 0.5f) dest.isFirstPerson.value = src.isFirstPerson.value;
        }

        static void Blend(BlendableFloat src, ref BlendableFloat dest, float alpha) {
            float t = alpha * src.alpha;
            dest.value += (src.value - dest.value) * t;
        }
    }

    public class CharacterCameraParams : ScriptableObject {
        public CharacterCameraParamsData data = CharacterCameraParamsData.basic;
    }

    public class NetworkedViewAngles : MonoBehaviour {
        public PitchYawPair viewAngles;
        public bool hasEffectiveAuthority => Util.HasEffectiveAuthority(GetComponent<NetworkIdentity>());
    }

    public class CameraTargetParams : MonoBehaviour {
        public struct CameraParamsOverrideRequest {
            public CharacterCameraParamsData cameraParamsData;
            public float priority;
        }

        public struct CameraParamsOverrideHandle {
            internal object target;
            public bool isValid => target != null;
        }

        readonly List<(object key, CameraParamsOverrideRequest request)> overrides = new List<(object, CameraParamsOverrideRequest)>();

        public CharacterCameraParams cameraParams;
        public CharacterCameraParamsData currentCameraParamsData = CharacterCameraParamsData.basic;
        public Vector2 recoil;
        public Transform cameraPivotTransform;
        public bool dontRaycastToPivot;

        void Awake() => Recalculate();

        /// <summary>
        /// The game blends an override in over transitionDuration; this stub ignores that argument
        /// and applies the override at once, and RemoveParamsOverride likewise takes effect at
        /// once.
        /// </summary>
        public CameraParamsOverrideHandle AddParamsOverride(CameraParamsOverrideRequest request, float transitionDuration) {
            var key = new object();
            overrides.Add((key, request));
            Recalculate();
            return new CameraParamsOverrideHandle { target = key };
        }

        public void RemoveParamsOverride(CameraParamsOverrideHandle handle, float transitionDuration) {
            overrides.RemoveAll(o => o.key == handle.target);
            Recalculate();
        }

        /// <summary>The body's own params, then the overrides from lowest priority to highest.</summary>
        void Recalculate() {
            currentCameraParamsData = cameraParams ? cameraParams.data : CharacterCameraParamsData.basic;
            foreach(var o in overrides.OrderBy(o => o.request.priority)) {
                var data = o.request.cameraParamsData;
                CharacterCameraParamsData.Blend(ref data, ref currentCameraParamsData, 1);
            }
        }
    }

    [RequireComponent(typeof(Camera))]
    public class CameraRigController : MonoBehaviour {
        public static readonly List<CameraRigController> instancesList = new List<CameraRigController>();
        public static readonly BoolConVar enableSprintSensitivitySlowdown = new BoolConVar(true);

        object instanceData;

        public NetworkUser viewer;
        public GameObject target;
        public bool isControlAllowed = true;
        public float baseFov = 60;
        /// <summary>The viewer's mouse movement this frame (the host's part sets it).</summary>
        public Vector2 userLookInput;

        public CameraModeBase cameraMode { get; private set; }
        public CameraState currentCameraState { get; private set; }
        public Camera sceneCam => GetComponent<Camera>();
        public CharacterBody targetBody => target ? target.GetComponent<CharacterBody>() : null;
        public bool isViewerControlled {
            get {
                var master = targetBody ? targetBody.master : null;
                var player = master ? master.playerCharacterMasterController : null;
                return player && viewer && player.networkUser == viewer;
            }
        }

        void OnEnable() => instancesList.Add(this);
        void OnDisable() => instancesList.Remove(this);

        /// <summary>The game's own choice: the player camera for a body the viewer controls, else spectating.</summary>
        public CameraModeBase ChooseCameraMode() =>
            Hook.Chain<Func<CameraRigController, CameraModeBase>>(MethodBase.GetCurrentMethod(),
                self => self.isViewerControlled ? CameraModePlayerBasic.playerBasic : CameraModePlayerBasic.spectator)(this);

        void Update() {
            var mode = ChooseCameraMode();
            if(mode != cameraMode) {
                cameraMode = mode;
                instanceData = mode.CreateInstanceData(this);
            }
            var body = targetBody;
            var context = new CameraModeBase.CameraModeContext {
                cameraInfo = new CameraModeBase.CameraInfo { cameraRigController = this, previousCameraState = currentCameraState, baseFov = baseFov },
                targetInfo = new CameraModeBase.TargetInfo {
                    target = target, body = body, isViewerControlled = isViewerControlled,
                    networkedViewAngles = target ? target.GetComponent<NetworkedViewAngles>() : null,
                    targetParams = target ? target.GetComponent<CameraTargetParams>() : null,
                    isSprinting = body && body.isSprinting,
                },
            };
            mode.CollectLookInputInternal(instanceData, in context, out var look);
            mode.ApplyLookInputInternal(instanceData, in context, new CameraModeBase.ApplyLookInputArgs { lookInput = look.lookInput });
            mode.UpdateInternal(instanceData, in context, out var result);
            currentCameraState = result.cameraState;
            transform.SetPositionAndRotation(result.cameraState.position, result.cameraState.rotation);
        }

        /// <summary>How far the camera can go along the ray before it comes within wallCushion of a wall.</summary>
        public float Raycast(Ray ray, float maxDistance, float wallCushion) {
            int world = ~0;
            if(target) world &= ~(1 << target.layer);
            return Physics.Raycast(ray.origin, ray.direction, out var hit, maxDistance + wallCushion, world, QueryTriggerInteraction.Ignore)
                ? Mathf.Max(0, hit.distance - wallCushion) : maxDistance;
        }
    }
}

namespace RoR2.CameraModes {
    public abstract class CameraModeBase {
        public struct CameraInfo {
            public CameraRigController cameraRigController;
            public CameraState previousCameraState;
            public float baseFov;
        }

        public struct TargetInfo {
            public GameObject target;
            public CharacterBody body;
            public bool isViewerControlled, skillsAreDisabled, showSecondaryElectricity, isSprinting;
            public NetworkedViewAngles networkedViewAngles;
            public CameraTargetParams targetParams;
        }

        public struct CameraModeContext {
            public CameraInfo cameraInfo;
            public TargetInfo targetInfo;
        }

        public struct ApplyLookInputArgs {
            public Vector2 lookInput;
        }

        public struct CollectLookInputResult {
            public Vector2 lookInput;
        }

        public struct UpdateResult {
            public CameraState cameraState;
            public bool showSprintParticles, showDisabledSkillsParticles, showSecondaryElectricityParticles;
            public GameObject firstPersonTarget;
            public HurtBox lastCrosshairHurtBox;
            public Vector3 crosshairWorldPosition;
        }

        public abstract object CreateInstanceData(CameraRigController cameraRigController);
        public abstract void CollectLookInputInternal(object rawInstanceData, in CameraModeContext context, out CollectLookInputResult output);
        public abstract void ApplyLookInputInternal(object rawInstanceData, in CameraModeContext context, in ApplyLookInputArgs input);
        public abstract void UpdateInternal(object rawInstanceData, in CameraModeContext context, out UpdateResult result);
    }

    /// <summary>The game's own camera: pitch and yaw from the mouse, behind the target's pivot.</summary>
    public class CameraModePlayerBasic : CameraModeBase {
        public static readonly CameraModePlayerBasic playerBasic = new CameraModePlayerBasic { isSpectatorMode = false };
        public static readonly CameraModePlayerBasic spectator = new CameraModePlayerBasic { isSpectatorMode = true };

        public bool isSpectatorMode;

        public class InstanceData {
            public PitchYawPair pitchYaw;
            public float neutralFov, neutralFovVelocity, currentCameraDistance, cameraDistanceVelocity;
            public HurtBox lastCrosshairHurtBox;
        }

        public override object CreateInstanceData(CameraRigController cameraRigController) {
            var euler = cameraRigController.transform.rotation.eulerAngles;
            return new InstanceData { pitchYaw = new PitchYawPair(euler.x > 180 ? euler.x - 360 : euler.x, euler.y), neutralFov = cameraRigController.baseFov };
        }

        /// <summary>The viewer's mouse, halved while sprinting when the sprint slowdown setting is on.</summary>
        public override void CollectLookInputInternal(object rawInstanceData, in CameraModeContext context, out CollectLookInputResult output) {
            // The game reads look input from the viewer's input player and applies the sensitivity
            // settings; this stub takes userLookInput as it was set.
            output.lookInput = context.targetInfo.isViewerControlled ? context.cameraInfo.cameraRigController.userLookInput : Vector2.zero;
            if(CameraRigController.enableSprintSensitivitySlowdown.value && context.targetInfo.isSprinting) output.lookInput *= 0.5f;
        }

        public override void ApplyLookInputInternal(object rawInstanceData, in CameraModeContext context, in ApplyLookInputArgs input) {
            var data = (InstanceData)rawInstanceData;
            var paramsData = ParamsOf(context);
            data.pitchYaw.pitch = Mathf.Clamp(data.pitchYaw.pitch - input.lookInput.y, paramsData.minPitch.value, paramsData.maxPitch.value);
            data.pitchYaw.yaw += input.lookInput.x;
            if(context.targetInfo.networkedViewAngles && context.targetInfo.networkedViewAngles.hasEffectiveAuthority) {
                context.targetInfo.networkedViewAngles.viewAngles = data.pitchYaw;
            }
        }

        public override void UpdateInternal(object rawInstanceData, in CameraModeContext context, out UpdateResult result) {
            var data = (InstanceData)rawInstanceData;
            var paramsData = ParamsOf(context);
            var rotation = Quaternion.Euler(data.pitchYaw.pitch, data.pitchYaw.yaw, 0);
            var position = context.cameraInfo.previousCameraState.position;
            if(context.targetInfo.target) {
                var pivot = context.targetInfo.target.transform.position + new Vector3(0, paramsData.pivotVerticalOffset.value, 0);
                var offset = rotation * paramsData.idealLocalCameraPos.value;
                position = pivot + offset.normalized * context.cameraInfo.cameraRigController.Raycast(new Ray(pivot, offset), offset.magnitude, paramsData.wallCushion.value);
            }
            // The game's player camera also fills in the sprint and disabled-skill particle flags,
            // the first-person target and the crosshair hurt box; this stub leaves them at their
            // defaults, false and null.
            result = default;
            result.cameraState = new CameraState { position = position, rotation = rotation, fov = paramsData.fov.value };
            UpdateCrosshair(rawInstanceData, in context, ref result.cameraState, ref position, out result.crosshairWorldPosition);
        }

        static CharacterCameraParamsData ParamsOf(in CameraModeContext context) =>
            context.targetInfo.targetParams ? context.targetInfo.targetParams.currentCameraParamsData : CharacterCameraParamsData.basic;

        /// <summary>Where the camera's forward ray, started from the given point, meets the world.</summary>
        protected void UpdateCrosshair(object rawInstanceData, in CameraModeContext context, ref CameraState cameraState, ref Vector3 raycastStartPlanePoint, out Vector3 crosshairWorldPosition) {
            var direction = cameraState.rotation * Vector3.forward;
            crosshairWorldPosition = Physics.Raycast(raycastStartPlanePoint, direction, out var hit, 1000, ~0, QueryTriggerInteraction.Ignore)
                ? hit.point : raycastStartPlanePoint + direction * 1000;
        }
    }
}
