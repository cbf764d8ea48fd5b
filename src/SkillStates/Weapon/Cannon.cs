/*
 * Two states for the primary cannon: Cannon fires and soon returns to main, and CannonReload
 * returns one primary stock per pass, chaining into itself until stock is full. Both states time
 * themselves against a fraction of the cannonReload setting, aged faster by attack speed.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Magrider.Components;

namespace Magrider.SkillStates.Weapon
{
    /// <summary>
    /// Fires one shell on the authority instance and returns to main after a tenth of the reload
    /// setting. Recoil animation and the controller's shot callback run on every instance.
    /// </summary>
    public class Cannon : BaseSkillState
    {
        public static float damageCoefficient => Config.cannonDamage;

        [SerializeField]
        public static GameObject projectilePrefab;

        /// <summary>
        /// With cannonReload at 2, this state lasts 0.2 seconds at attack speed 1, and CannonReload
        /// lasts 1.8.
        /// </summary>
        private float baseDuration => 0.1f * Config.cannonReload;

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority) {
                FireCannon();
            }

            // Runs without an authority check, unlike the projectile.
            MagriderController controller = GetComponent<MagriderController>();
            if (controller) {
                controller.animator.FiredShot(1);
                controller.OnShotFired();
            }
        }

        private void FireCannon() {
            Ray aimRay = GetAimRay();
            // Projectile damage is the damage stat times the cannonDamage setting, with a fixed
            // force of 270.
            FireProjectileInfo baseShootInfo =
                new FireProjectileInfo {
                    projectilePrefab = projectilePrefab,
                    position = aimRay.origin,
                    rotation = Util.QuaternionSafeLookRotation(aimRay.direction),
                    owner = base.gameObject,
                    damage = base.damageStat * damageCoefficient,
                    crit = base.RollCrit(),
                    force = 270f,
                    damageColorIndex = DamageColorIndex.Default
                };
            ProjectileManager.instance.FireProjectile(baseShootInfo);
        }

        public override void FixedUpdate()
        {
            // base.FixedUpdate is not called, so fixedAge advances only here. At attack speed 2
            // the state ends after half its base duration.
            fixedAge += Time.deltaTime * attackSpeedStat;
            if (isAuthority && fixedAge >= baseDuration)
                outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }

    class CannonReload : BaseState 
    {
        private float baseDuration => 0.9f * Config.cannonReload;

        private bool hasGivenStock;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Adds (attackSpeed - 1) times the frame time on top of the base update's own advance,
            // so attack speed 1 adds nothing and higher speeds age the state faster.
            fixedAge += Time.deltaTime * (characterBody.attackSpeed - 1);
            // Only the authority grants stock and changes state.
            if (!isAuthority || fixedAge < baseDuration)
                return;
            GiveStock();
            // Each new CannonReload grants one stock, so reloading repeats until primary stock
            // reaches its maximum.
            if (skillLocator.primary.stock < skillLocator.primary.maxStock) {
                outer.SetNextState(new CannonReload());
            } else {
                outer.SetNextStateToMain();
            }
        }

        private void GiveStock() {
            // Guards against granting twice if FixedUpdate runs again before the queued transition
            // happens.
            if (hasGivenStock)
                return;
            var primary = skillLocator.primary;
            primary.stock = Mathf.Min(primary.stock + 1, primary.maxStock);
            // Restarts the skill's own recharge timer after the manual stock grant.
            primary.rechargeStopwatch = 0f;
            hasGivenStock = true;
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}
