/*
 * Magrider's recharge skill: on entry it cleanses the body on the server, plays a sound, and on
 * the authority refills the utility skill through the ammo-pack path before returning to the main
 * state at once.
 */
using RoR2;

namespace Magrider.SkillStates {
    internal class MagRecharge : EntityStates.BaseSkillState {
        public override void OnEnter() {
            base.OnEnter();
            if(UnityEngine.Networking.NetworkServer.active) {
                CleanseSystem.CleanseBodyServer(characterBody, true, false, true, true, true, true);
            }
            AkSoundEngine.PostEvent("magrider_recharge", gameObject);
            if(isAuthority) {
                // For Magrider's magburner, the Hooks override of CanApplyAmmoPack refills fuel
                // itself and returns false, so ApplyAmmoPack is skipped.
                if(skillLocator.utility.CanApplyAmmoPack()) {
                    skillLocator.utility.ApplyAmmoPack();
                }
                outer.SetNextStateToMain();
            }
        }
    }
}
