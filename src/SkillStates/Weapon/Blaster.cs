/*
 * Primary blaster shot: the authority fires one projectile along the aim ray, every machine plays
 * the firing animation and the shot callback, and the state lasts a base 2/15 s divided by attack
 * speed.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace Magrider.SkillStates.Weapon {
    public class Blaster : BaseSkillState {
        [SerializeField]
        public static GameObject projectilePrefab;

        const float baseDuration = 2f / 15f;

        /// <summary>
        /// The projectile deals damageStat times this value, read from Config on each shot.
        /// </summary>
        public static float damageCoefficient => Config.blasterDamage;

        public override void OnEnter() {
            base.OnEnter();
            if(isAuthority) {
                FireCannon();
            }

            var controller = GetComponent<Magrider.Components.MagriderController>();
            if(controller) {
                controller.animator.FiredShot(.7f);
                controller.OnShotFired();
            }
        }

        public override void FixedUpdate() {
            // Advances fixedAge by time times attack speed in place of the base update, so the
            // duration shrinks as attack speed rises. For example, 2/15 s at attack speed 2 takes
            // about 0.067 s.
            fixedAge += Time.deltaTime * attackSpeedStat;
            if(isAuthority && fixedAge >= baseDuration) {
                outer.SetNextStateToMain();
            }
        }

        private void FireCannon() {
            var ray = GetAimRay();
            FireProjectileInfo fireProjectileInfo = new FireProjectileInfo {
                projectilePrefab = projectilePrefab,
                position = ray.origin,
                rotation = Util.QuaternionSafeLookRotation(ray.direction),
                owner = gameObject,
                damage = base.damageStat * damageCoefficient,
                crit = base.RollCrit(),
                force = 90f,
                damageColorIndex = DamageColorIndex.Default
            };
            ProjectileManager.instance.FireProjectile(fireProjectileInfo);
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            return InterruptPriority.PrioritySkill;
        }
    }
}
