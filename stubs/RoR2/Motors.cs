// Stand-in for the game's movement parts (RoR2): character motor, gravity and flight parameters,
// the motor interfaces the game calls on a body, jump pads and vertical lifts.
using System;
using System.Reflection;
using MonoMod.RuntimeDetour;
using UnityEngine;

namespace RoR2 {
    public struct CharacterGravityParameters {
        public int environmentalAntiGravityGranterCount;
        public int antiGravityNeutralizerCount;
        public int channeledAntiGravityGranterCount;

        /// <summary>Gravity holds unless something grants anti-gravity that no neutralizer cancels.</summary>
        public bool CheckShouldUseGravity() =>
            environmentalAntiGravityGranterCount + channeledAntiGravityGranterCount <= 0 || antiGravityNeutralizerCount > 0;
    }

    public struct CharacterFlightParameters {
        public int channeledFlightGranterCount;
        public bool CheckShouldUseFlight() => channeledFlightGranterCount > 0;
    }

    public struct PhysForceInfo {
        public Vector3 force;
        public int _flags;
    }

    public interface IPhysMotor {
        float mass { get; }
        Vector3 velocity { get; }
        Vector3 velocityAuthority { get; set; }
        void ApplyForceImpulse(in PhysForceInfo physForceInfo);
    }

    public interface IDisplacementReceiver {
        void AddDisplacement(Vector3 displacement);
    }

    public interface ICharacterGravityParameterProvider {
        CharacterGravityParameters gravityParameters { get; set; }
    }

    public interface ICharacterFlightParameterProvider {
        CharacterFlightParameters flightParameters { get; set; }
    }

    public class CharacterMotor : MonoBehaviour {
        public Vector3 velocity;
        public CharacterGravityParameters gravityParameters;
        public bool hasEffectiveAuthority => Util.HasEffectiveAuthority(GetComponent<UnityEngine.Networking.NetworkIdentity>());
    }

    /// <summary>A jump pad: a character motor touching its trigger is launched with jumpVelocity.</summary>
    public class JumpVolume : MonoBehaviour {
        public Vector3 jumpVelocity;
        public string jumpSoundString;

        void OnTriggerStay(Collider other) => Hook.Chain<Action<JumpVolume, Collider>>(MethodBase.GetCurrentMethod(), (self, collider) => self.Launch(collider))(this, other);

        void Launch(Collider other) {
            if(other.TryGetComponent(out CharacterMotor motor) && motor.hasEffectiveAuthority) {
                motor.velocity = jumpVelocity;
                Util.PlaySound(jumpSoundString, gameObject);
            }
        }
    }

    /// <summary>
    /// A lift: a character motor inside its trigger gets anti-gravity. The plugin's IL hook anchors on
    /// the motor check right after the branch on whether the collider has one.
    /// </summary>
    public class VerticalLift : MonoBehaviour {
        public void SafeOnTriggerEnter(Collider other) {
            if(other.TryGetComponent(out CharacterMotor motor) && motor) {
                motor.gravityParameters.environmentalAntiGravityGranterCount++;
            }
        }

        public void SafeOnTriggerExit(Collider other) {
            if(other.TryGetComponent(out CharacterMotor motor) && motor) {
                motor.gravityParameters.environmentalAntiGravityGranterCount--;
            }
        }
    }
}
