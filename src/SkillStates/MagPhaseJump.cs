/*
 * Runs Magrider's phase jump, a short-range teleport in the current direction of travel. During
 * the windup a marker follows the predicted landing point each frame. When the windup ends, the
 * authority moves the body by GetJumpDelta, which shortens or cancels the move when collision
 * checks find geometry, and then hands over to MagPhaseJumpWinddown. Visual effects start on entry
 * and end either at the jump or on exit.
 */
using Lanrania;
using Magrider.Components;
using MotorAPI;
using RoR2;
using System;
using UnityEngine;
using K = KinematicCharacterController;
using E = EntityStates;
using HG;

namespace Magrider.SkillStates {
    internal class MagPhaseJump : E.EntityState {
        static readonly ConfigVar<float> windup = new ConfigVar<float>("phasejump", "windup", 0.25f);
        static readonly ConfigVar<float> velocityMul = new ConfigVar<float>("phasejump", "velocitymul", 2f);
        static readonly ConfigVar<float> maxDistance = new ConfigVar<float>("phasejump", "maxdistance", 17.5f);

        [SerializeField] public static GameObject endPointPrefab;
        [SerializeField] public static Material effectMaterial;
        TemporaryOverlayInstance temporaryOverlay;
        GameObject endpoint;
        /// <summary>
        /// Set once the jump has run, so it happens only once and OnExit does not end the effects a
        /// second time.
        /// </summary>
        bool jumped;
        KccBodyMover kccBodyMover;

        Vector3 direction {
            get {
                Vector3 velocity;
                // The authority reads its own rigidbody, while other clients read the velocity
                // reported by KccBodyMover, which is looked up once and cached.
                if(isAuthority) {
                    velocity = rigidbody.velocity;
                }
                else if(kccBodyMover ??= GetComponent<KccBodyMover>()) {
                    velocity = kccBodyMover.Velocity;
                }
                else {
                    return Vector3.zero;
                }
                // Speeds below 0.1 give no jump.
                if(velocity.sqrMagnitude < 0.01f) {
                    return Vector3.zero;
                }

                // Removes the vertical part of the velocity, scales it, and caps it at maxDistance
                // times the move-speed ratio. For example, 10 m/s times 2 gives 20, which is
                // capped to 17.5 at base speed but stays 20 at 1.5x speed, where the cap is 26.25.
                return Vector3.ClampMagnitude(velocityMul * Vector3.ProjectOnPlane(velocity, transform.up), maxDistance * characterBody.moveSpeed / characterBody.baseMoveSpeed);
            }
        }

        public override void OnEnter() {
            base.OnEnter();
            PlayEffects();
            endpoint = UnityEngine.Object.Instantiate(endPointPrefab);
        }

        public override void OnExit() {
            base.OnExit();
            if(!jumped) {
                EndEffects();
            }
        }

        public override void Update() {
            base.Update();
            if(endpoint) {
                endpoint.transform.position = transform.position + GetJumpDelta(direction);
            }
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if(fixedAge >= windup && !jumped) {
                if(isAuthority) {
                    transform.position += GetJumpDelta(direction);
                    // Makes physics see the new position at once, before the next simulation step.
                    Physics.SyncTransforms();
                    outer.SetState(new MagPhaseJumpWinddown() {
                        fixedAge = fixedAge - windup
                    });
                }
                EndEffects();
                jumped = true;
            }
        }

        /// <summary>
        /// Returns the full delta when the path and the landing box are clear. Otherwise a
        /// rigidbody sweep limits it to 95% of the nearest hit that is not this body, or it returns
        /// zero when the body is blocked right in front.
        /// </summary>
        Vector3 GetJumpDelta(Vector3 direction) {
            float distance = direction.magnitude;
            if(distance < 0.01f) {
                return default;
            }
            if(!Physics.Raycast(transform.position, direction, distance, LayerIndex.collisionMasks[gameObject.layer])) {
                // The box is placed at the landing point, raised 0.44 in world space and turned to
                // match the body. The pooled results are returned on both branches.
                int overlapcount = HGPhysics.OverlapBox(out var overlaps, transform.position + direction + new Vector3(0, 0.44f, 0.1f), new Vector3(3.7f, 1.5f, 5.5f), transform.rotation, LayerIndex.collisionMasks[gameObject.layer], QueryTriggerInteraction.Ignore);
                // An overlap that is only this body's own collider still counts as clear.
                if(overlapcount == 0 || overlapcount == 1 && overlaps[0].gameObject == gameObject) {
                    HGPhysics.ReturnResults(overlaps);
                    return direction;
                }
                else {
                    HGPhysics.ReturnResults(overlaps);
                }
            }

            RaycastHit[] hits = rigidbody.SweepTestAll(direction, distance, QueryTriggerInteraction.Ignore);
            if(hits.Length == 0) {
                var initialpos = rigidbody.position;
                // The path looked blocked, but the sweep found nothing. The body is backed up 0.03
                // and swept 1 unit to detect contact right at the start. The position is restored
                // on both outcomes.
                rigidbody.position -= direction / distance * .03f;
                if(rigidbody.SweepTest(direction, out var hit, 1, QueryTriggerInteraction.Ignore)) {
                    rigidbody.position = initialpos;
                    return default;
                }
                else {
                    rigidbody.position = initialpos;
                }
            }

            if(hits.Length > 0) {
                float minimumdistance = distance;
                for(int i = 0; i < hits.Length; i++) {
                    if(minimumdistance > hits[i].distance && hits[i].collider.gameObject != gameObject) {
                        minimumdistance = hits[i].distance;
                    }
                }
                // For example, with distance 20 and the nearest hit at 10, the scale is 10 × 0.95
                // / 20 = 0.475, giving a 9.5-unit move. If the only hits are the body itself, the
                // move is 95% of the full distance.
                direction *= minimumdistance * 0.95f / distance;
            }
            return direction;
        }

        void PlayEffects() {
            AkSoundEngine.PostEvent("magrider_phase_skimmer", gameObject);
            var model = GetModelTransform();
            if(model && model.TryGetComponent(out CharacterModel characterModel)) {
                // The overlay is added only when the model has a CharacterModel, so
                // temporaryOverlay can stay null, which EndEffects allows for.
                temporaryOverlay = TemporaryOverlayManager.AddOverlay(gameObject);
                temporaryOverlay.duration = 0.25f;
                temporaryOverlay.originalMaterial = effectMaterial;
                temporaryOverlay.AddToCharacterModel(characterModel);
            }
        }

        void EndEffects() {
            temporaryOverlay?.Destroy();
            E.EntityState.Destroy(endpoint);
        }

        public override E.InterruptPriority GetMinimumInterruptPriority() {
            return E.InterruptPriority.PrioritySkill;
        }
    }
}
