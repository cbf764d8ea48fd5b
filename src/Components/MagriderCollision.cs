/*
 * Deals ramming damage when the body strikes enemies, computed only on the authority instance.
 * Solid contacts arrive in OnCollisionEnter. Trigger contacts arrive through
 * MagriderCollisionMini, which starts the delayed TriggerHitCharacter. Both paths end in ApplyHit,
 * which records the target in hitList with an expiry time so a health component is struck once per
 * cooldown. Contacts with allies or non-characters only play a sound. Every contact also sets
 * collidedThisFrame, which FixedUpdate counts down.
 */
using RoR2;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Magrider.Components
{
    public class MagriderCollision : MonoBehaviour
    {
        /// <summary>
        /// Minimum relative speed for an enemy contact to deal damage, shared by the solid and
        /// trigger paths.
        /// </summary>
        internal const float VelocityHitThreshold = 15;

        internal MagriderController controller;
        internal Rigidbody rigidBody;
        /// <summary>
        /// Set to 2 on any contact and decremented once per fixed step, so it stays positive for
        /// two steps after a collision.
        /// </summary>
        internal int collidedThisFrame;

        /// <summary>
        /// Pairs of health-component instance ID and expiry fixed time. Entries are appended in
        /// order of expiry as long as the cooldown setting stays the same.
        /// </summary>
        readonly List<(int, float)> hitList = new List<(int, float)>();
        MeshCollider hull;

        internal CharacterBody characterBody => controller.body;

        void Awake() {
            controller = GetComponent<MagriderController>();
            rigidBody = GetComponent<Rigidbody>();
            hull = GetComponent<MeshCollider>();
        }

        void FixedUpdate() {
            // Removes expired entries from the front and stops at the first one still active.
            while (hitList.Count > 0) {
                if (hitList[0].Item2 > Time.fixedTime) {
                    break;
                }
                hitList.RemoveAt(0);
            }

            if (collidedThisFrame > 0) {
                collidedThisFrame--;
            }
        }

        void OnCollisionEnter(Collision collision) {
            // Only the authority computes hits, so damage is not applied once per instance.
            if (!characterBody.hasEffectiveAuthority) {
                return;
            }

            float velocityMagnitude = collision.relativeVelocity.magnitude;
            // Falls back to the CharacterModel's body when no HealthComponent sits in the parents.
            HealthComponent healthComponent = collision.gameObject.GetComponentInParent<HealthComponent>();
            CharacterBody otherBody;
            if (healthComponent) {
                otherBody = healthComponent.body;
            } else {
                otherBody = collision.gameObject.GetComponentInParent<CharacterModel>()?.body;
                healthComponent = otherBody?.healthComponent;
            }


            // Enemy means a different team. Allies and objects without a character body only get a
            // sound, and only above 2 units per second.
            if (otherBody && otherBody.teamComponent.teamIndex != characterBody.teamComponent.teamIndex) {
                if (velocityMagnitude > VelocityHitThreshold && !HitListContains(healthComponent)) {
                    CollisionHitCharacter(healthComponent, collision);
                }
            } else if (velocityMagnitude > 2) {
                // Sound strength is the impulse divided by the combined mass; an object without a
                // rigidbody counts as zero mass.
                controller.PlayCollisionSoundNetworked(GetCollisionPosition(collision), collision.impulse.magnitude / (rigidBody.mass + (collision.rigidbody ? collision.rigidbody.mass : 0)));
            }
            // Set whether or not anything was damaged or heard.
            collidedThisFrame = 2;
        }

        void CollisionHitCharacter(HealthComponent healthComponent, Collision collision) {
            Vector3 collisionPosition = GetCollisionPosition(collision);
            float otherMass = collision.rigidbody ? collision.rigidbody.mass : 0;
            // Uses the reduced mass m1 * m2 / (m1 + m2). For example, masses 1000 and 100 at
            // relative speed 20 give about 90.9 * 20 ≈ 1818. A target without a rigidbody gets
            // zero force.
            Vector3 hitMomentum = -collision.relativeVelocity / (rigidBody.mass + otherMass) * rigidBody.mass * otherMass;
            ApplyHit(healthComponent, collisionPosition, hitMomentum, collision.relativeVelocity.magnitude);

            controller.PlayCollisionSoundNetworked(collisionPosition, collision.impulse.magnitude / (rigidBody.mass + (collision.rigidbody ? collision.rigidbody.mass : 0)));
        }

        Vector3 GetCollisionPosition(Collision collision) {
            Vector3 contactPoint;
            // With no contact points, the warning is logged and the body's core position stands
            // in.
            if (collision.contactCount < 1) {
                Lanrania.log.warning($"empty contactCount");
                contactPoint = characterBody.corePosition;
            } else {
                contactPoint = collision.GetContact(0).point;
            }
            return contactPoint;
        }

        internal IEnumerator TriggerHitCharacter(HealthComponent healthComponent, Collider collider, Vector3 hitVelocity) {
            // After the short wait the hit list is checked again, so a solid collision landing in
            // that window wins and the trigger hit is dropped.
            yield return new WaitForSeconds(0.05f);
            if (HitListContains(healthComponent)) {
                yield break;
            }
            // Hit position is the point on the hull mesh closest to the trigger collider's
            // transform.
            Vector3 collisionPosition = hull.ClosestPoint(collider.transform.position);

            float otherMass = healthComponent.body.rigidbody ? healthComponent.body.rigidbody.mass : 0;

            // Same reduced-mass momentum as the solid path, along the given velocity (own minus
            // the target's).
            Vector3 hitMomentum = hitVelocity / (rigidBody.mass + otherMass) * rigidBody.mass * otherMass;
            ApplyHit(healthComponent, collisionPosition, hitMomentum, hitVelocity.magnitude);
            controller.PlayCollisionSoundNetworked(collisionPosition, hitVelocity.magnitude * 0.5f);
        }

        void ApplyHit(HealthComponent healthComponent, Vector3 position, Vector3 impulse, float speed) {
            // Recorded before damage so that both paths see the target as hit at once.
            hitList.Add((healthComponent.GetInstanceID(), Time.fixedTime + Config.collisionCooldown));
            var hitParams = new BlastAttack.BlastAttackDamageInfo {
                damage = characterBody.damage * Config.collisionDamage * speed,
                damageColorIndex = DamageColorIndex.Default,
                damageType = DamageTypeCombo.GenericUtility,
                damageModifier = HurtBox.DamageModifier.Normal,
                crit = Util.CheckRoll(characterBody.crit, characterBody.master),
                attacker = gameObject,
                position = position,
                force = impulse,
                procCoefficient = 1,
                procChainMask = new ProcChainMask(),
                canRejectForce = false,
                hitHealthComponent = healthComponent,
            };
            // The server applies damage directly; a client reports it through BlastAttack's client
            // path.
            if (NetworkServer.active) {
                BlastAttack.PerformDamageServer(ref hitParams);
            } else {
                BlastAttack.ClientReportDamage(ref hitParams);
            }
        }

        /// <summary>
        /// Linear scan by instance ID, including entries not yet pruned by FixedUpdate.
        /// </summary>
        internal bool HitListContains(HealthComponent hc) {
            int collider = hc.GetInstanceID();
            for (int i = 0; i < hitList.Count; i++) {
                if (hitList[i].Item1 == collider) {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Relays trigger contacts from a child collider to the parent MagriderCollision.
    /// </summary>
    internal class MagriderCollisionMini : MonoBehaviour
    {
        [SerializeField]
        MagriderCollision parentCollision;

        void OnTriggerEnter(Collider collider) {
            if (!parentCollision.characterBody.hasEffectiveAuthority) {
                return;
            }

            HurtBox hurtBox = collider.GetComponent<HurtBox>();
            if (hurtBox) {
                HealthComponent healthComponent = hurtBox.healthComponent;
                CharacterBody otherBody = hurtBox.healthComponent?.body;
                if (otherBody && otherBody.teamComponent.teamIndex != parentCollision.characterBody.teamComponent.teamIndex) {
                    // Triggers carry no collision data, so relative velocity is built from the two
                    // rigidbodies. A target without one counts as still.
                    Vector3 relativeVelocity = parentCollision.rigidBody.velocity - (otherBody.rigidbody ? otherBody.rigidbody.velocity : Vector3.zero);
                    if (relativeVelocity.magnitude > MagriderCollision.VelocityHitThreshold && !parentCollision.HitListContains(healthComponent)) {
                        // Both thresholds are checked again before the coroutine starts, and the
                        // hit list is checked once more inside it after the delay.
                        StartCoroutine(parentCollision.TriggerHitCharacter(healthComponent, collider, relativeVelocity));
                    }
                }
            }
        }


    }
}
