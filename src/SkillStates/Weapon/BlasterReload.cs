using EntityStates;
using EntityStates.Bandit2.Weapon;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace Magrider.SkillStates.Weapon {
    /// <summary>
    /// Reloads the blaster one charge at a time, scaled by attack speed. After each reload interval
    /// the authority adds one primary charge, then either starts a fresh BlasterReload for the next
    /// charge or returns to main once the primary is full.
    /// </summary>
    internal class BlasterReload : BaseState {
        bool hasGivenStock = false;
        private float baseDuration => Config.blasterReload;

        public override void FixedUpdate() {
            base.FixedUpdate();
            // base.FixedUpdate has already added deltaTime, and this adds attackSpeed - 1 times
            // more, so the age grows at deltaTime × attackSpeed. For example, a 1 s reload at 1.5
            // attack speed takes about 0.67 s.
            fixedAge += Time.deltaTime * (characterBody.attackSpeed - 1);
            if(!isAuthority || fixedAge < baseDuration) {
                return;
            }
            GiveStock();
            if(skillLocator.primary.stock < skillLocator.primary.maxStock) {
                Util.PlayAttackSpeedSound(Reload.enterSoundString, gameObject, characterBody.attackSpeed);
                outer.SetNextState(new BlasterReload());
            }
            else {
                Util.PlayAttackSpeedSound(Reload.exitSoundString, gameObject, characterBody.attackSpeed);
                outer.SetNextStateToMain();
            }
        }

        /// <summary>
        /// The flag limits each reload state to one charge, even if FixedUpdate runs again before
        /// the state switch takes effect.
        /// </summary>
        void GiveStock() {
            if(hasGivenStock) {
                return;
            }
            GenericSkill primary = skillLocator.primary;
            primary.stock = Mathf.Min(primary.stock + 1, primary.maxStock);
            // Resetting the stopwatch restarts the skill's own recharge timer after a manual
            // reload.
            primary.rechargeStopwatch = 0;
            hasGivenStock = true;
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            return InterruptPriority.Skill;
        }
    }
}
