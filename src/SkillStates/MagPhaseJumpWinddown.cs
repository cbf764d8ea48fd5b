/*
 * Handles the short recovery after a phase jump and carries the post-jump position over the
 * network. The state serializes a character transform snapshot. Receivers place the body at that
 * position straight away and replace their buffered snapshots, so interpolation does not slide the
 * body from where it was before the jump.
 */
using Lanrania;
using EntityStates;
using RoR2.Networking;
using UnityEngine.Networking;

namespace Magrider.SkillStates {
    internal class MagPhaseJumpWinddown : EntityState {
        static readonly ConfigVar<float> winddown = new ConfigVar<float>("phasejump", "winddown", 0.25f);

        public override void FixedUpdate() {
            base.FixedUpdate();
            // Only the authority ends the state, after winddown seconds, which include any time
            // carried over from MagPhaseJump.
            if(fixedAge >= winddown && isAuthority) {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            return InterruptPriority.PrioritySkill;
        }

        #region Offload networktransform update

        public override void OnSerialize(NetworkWriter writer) {
            base.OnSerialize(writer);
            var CNT = GetComponent<CharacterNetworkTransform>(); //need this to write a snapshot 
            // Stores the fresh snapshot as newest and sends that same snapshot. OnDeserialize must
            // read the same message type, after the base data, for the stream to line up.
            CNT.newestNetSnapshot = CNT.BuildSnapshot();
            writer.Write(new CharacterNetworkTransformManager.CharacterUpdateMessage() {
                gameObject = gameObject,
                newPosition = CNT.newestNetSnapshot.position,
                aimDirection = CNT.newestNetSnapshot.aimDirection,
                moveVector = CNT.newestNetSnapshot.moveVector,
                rotation = CNT.newestNetSnapshot.rotation,
                isGrounded = CNT.newestNetSnapshot.isGrounded,
                timestamp = CNT.newestNetSnapshot.serverTime,
                groundNormal = CNT.newestNetSnapshot.groundNormal,
            });
        }

        public override void OnDeserialize(NetworkReader reader) {
            base.OnDeserialize(reader);

            // this stuff here was taken from networktransform
            var CUM = reader.ReadMessage<CharacterNetworkTransformManager.CharacterUpdateMessage>(); //need this to read the message, instead of NT.HandleUpdateCharacter
            var snapshot = new CharacterNetworkTransform.Snapshot() {
                serverTime = CUM.timestamp,
                position = CUM.newPosition,
                moveVector = CUM.moveVector,
                aimDirection = CUM.aimDirection,
                rotation = CUM.rotation,
                isGrounded = CUM.isGrounded,
                groundNormal = CUM.groundNormal,
            };
            // Places the body at the sent position right away rather than waiting for
            // interpolation.
            transform.position = snapshot.position;

            // fix the server time rtt
            if(NetworkClient.active) {
                // On clients, the server time is moved forward by the filtered round-trip time
                // before the snapshot is buffered.
                snapshot.serverTime += RoR2.PlatformSystems.networkManager.filteredClientRttFixed;
            }

            var CNT = GetComponent<CharacterNetworkTransform>();
            // Clearing the buffer leaves this snapshot as the only interpolation target.
            CNT.snapshots.Clear();
            CNT.PushSnapshot(snapshot);
        }

        #endregion
    }
}
