/*
 * Runs the magburner boost while keeping normal character movement. The MagriderController boost
 * flag stays on for the whole state. The authority pays an upfront MagFuel cost and then drains
 * fuel every fixed step, ending the state when the key is released or fuel runs out.
 */
using EntityStates;
using Magrider.Components;
using RoR2;
using UnityEngine;

namespace Magrider.SkillStates {
    internal class Magburner : GenericCharacterMain {
        MagriderController controller;
        MagFuel magFuel;
        float burnerDuration => Config.magburnerDuration;

        public override void OnEnter() {
            base.OnEnter();
            magFuel = GetComponent<MagFuel>();
            controller = GetComponent<MagriderController>();
            controller.boost = true;

            if(isAuthority) {
                magFuel.TryConsumeMagFuel(Config.magburnerCost);
            }
            AkSoundEngine.PostEvent("magrider_engine_boost_loop_start", gameObject);
        }

        public override void OnExit() {
            controller.boost = false;
            AkSoundEngine.PostEvent("magrider_engine_boost_loop_stop", gameObject);
            base.OnExit();
        }

        public override void FixedUpdate() {
            base.FixedUpdate();
            if(!isAuthority) {
                return;
            }
            // Each step uses deltaTime / burnerDuration, so holding the key for burnerDuration
            // seconds uses 1 unit. For example, with a duration of 2 and steps of 0.02, that is
            // 0.01 per step over 100 steps.
            if(!inputBank.skill3.down || !magFuel.TryConsumeMagFuel(Time.deltaTime / burnerDuration)) {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            return InterruptPriority.Skill;
        }
    }
}
