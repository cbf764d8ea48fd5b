using KinematicCharacterController;
using RoR2;
using RoR2.CameraModes;
using System;
using UnityEngine;

namespace MotorAPI {
    /// <summary>
    /// A body moved by its own rigidbody instead of a CharacterMotor; the joins below let the game's
    /// jump pads launch it.
    /// </summary>
    public interface IMotor {
        Vector3 velocityAuthority { get; set; }
        bool ShouldJumpPadActivate(JumpVolume jumpPad);
    }

    [Serializable]
    public class MotorParams { }

    /// <summary>
    /// Gives a body's camera target its own camera modes.
    /// </summary>
    public interface ICameraModeProvider {
        CameraModePlayerBasic playerCameraMode { get; }
        CameraModePlayerBasic spectatorCameraMode { get; }
    }

    /// <summary>
    /// A copy without authority is not simulated: its rigidbody is kinematic and the mover carries it
    /// where the network puts it, measuring the velocity that the copy reads.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class KccBodyMover : MonoBehaviour {
        PhysicsMover mover;

        public Vector3 Velocity => mover ? mover.Velocity : Vector3.zero;

        public static void OnAuthorityUpdated(GameObject gameObject, bool hasAuthority) {
            if(!gameObject.TryGetComponent(out KccBodyMover bodyMover)) {
                bodyMover = gameObject.AddComponent<KccBodyMover>();
            }
            bodyMover.SetAuthority(hasAuthority);
        }

        void Awake() {
            if(!TryGetComponent(out mover)) {
                mover = gameObject.AddComponent<PhysicsMover>();
            }
        }

        void SetAuthority(bool hasAuthority) {
            GetComponent<Rigidbody>().isKinematic = !hasAuthority;
            mover.enabled = !hasAuthority;
        }
    }

    [Lanrania.Hook]
    internal static class Joins {
        [Lanrania.Hook(typeof(JumpVolume), "OnTriggerStay")]
        static void JumpPad_On_JumpVolume_OnTriggerStay(Action<JumpVolume, Collider> orig, JumpVolume self, Collider other) {
            orig(self, other);
            if(other.TryGetComponent(out IMotor motor) && motor.ShouldJumpPadActivate(self)) {
                motor.velocityAuthority = self.jumpVelocity;
                Util.PlaySound(self.jumpSoundString, self.gameObject);
            }
        }

        [Lanrania.Hook(typeof(CameraRigController), nameof(CameraRigController.ChooseCameraMode))]
        static CameraModeBase CameraMode_On_CameraRigController_ChooseCameraMode(Func<CameraRigController, CameraModeBase> orig, CameraRigController self) {
            if(self.target && self.target.TryGetComponent(out ICameraModeProvider provider)) {
                return self.isViewerControlled ? provider.playerCameraMode : provider.spectatorCameraMode;
            }
            return orig(self);
        }
    }
}
