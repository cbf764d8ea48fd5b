/*
 * Spawn state for the body: it gives 3 seconds of hidden invincibility on the server, plays the
 * teleport overlay, effect and sound, and is left on the first fixed update.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Magrider.SkillStates {
    internal class MagSpawnState : BaseState {
        public override void OnEnter() {
            base.OnEnter();
            if(NetworkServer.active) {
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, 3f);
            }
            TeleportOutController.AddTPOutEffect(gameObject.GetComponentInChildren<CharacterModel>(), 1f, 0f, SpawnTeleporterState.initialDelay);
            GameObject teleportEffectPrefab = Run.instance.GetTeleportEffectPrefab(gameObject);
            if(teleportEffectPrefab) {
                // transmit: false plays the effect only on this machine, and every machine runs
                // OnEnter itself.
                EffectManager.SimpleEffect(teleportEffectPrefab, transform.position, Quaternion.identity, transmit: false);
            }
            Util.PlaySound(SpawnTeleporterState.soundString, gameObject);
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if(isAuthority) {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            // Only a Death-priority state can interrupt spawning.
            return InterruptPriority.Death;
        }
    }
}
