using EntityStates;
using RoR2;
using UnityEngine;

namespace Magrider.SkillStates {
    /// <summary>
    /// Holds a zoomed camera while the secondary skill is active, in toggle or hold mode according
    /// to Config.scopeToggle. The camera override is added on entry and removed on exit through a
    /// handle that is cleared afterwards, so a repeated start or end does nothing.
    /// </summary>
    internal class Scope : BaseSkillState {
        const string soundStringEnter = "Play_railgunner_m2_scope_in";
        const string soundStringExit = "Play_railgunner_m2_scope_out";
        const float cameraOverridePriority = 1f;
        const float cameraTransitionDuration = 0f;

        [SerializeField] public static CharacterCameraParams cameraParams;

        CameraTargetParams.CameraParamsOverrideHandle cameraParamsOverrideHandle;

        public override void OnEnter() {
            base.OnEnter();
            StartScopeParamsOverride(cameraTransitionDuration);
            Util.PlaySound(soundStringEnter, base.gameObject);
        }

        public override void OnExit() {
            EndScopeParamsOverride(cameraTransitionDuration);
            Util.PlaySound(soundStringExit, base.gameObject);
            base.OnExit();
        }

        public override void FixedUpdate() {
            base.FixedUpdate();

            if(Config.scopeToggle) {
                if(isAuthority) {
                    var state = inputBank.skill2;
                    // In toggle mode a new press of the secondary exits the state. The press is
                    // marked as claimed so that it does not trigger the skill again straight away.
                    if(state.justPressed && !state.hasPressBeenClaimed) {
                        outer.SetNextStateToMain();
                        inputBank.skill2.hasPressBeenClaimed = true;
                    }
                }
            }
            else {
                // In hold mode the state ends as soon as the key is released.
                if(isAuthority && !IsKeyDownAuthority()) {
                    outer.SetNextStateToMain();
                }
            }
        }

        protected void StartScopeParamsOverride(float transitionDuration) {
            // A valid handle means an override is already active, so no second one is stacked.
            if(cameraParamsOverrideHandle.isValid) {
                return;
            }
            cameraParamsOverrideHandle = cameraTargetParams.AddParamsOverride(new CameraTargetParams.CameraParamsOverrideRequest {
                cameraParamsData = cameraParams.data,
                priority = cameraOverridePriority
            }, transitionDuration);
        }

        protected void EndScopeParamsOverride(float transitionDuration) {
            if(cameraParamsOverrideHandle.isValid) {
                cameraTargetParams.RemoveParamsOverride(cameraParamsOverrideHandle, transitionDuration);
                // Resetting the handle makes a later EndScopeParamsOverride call do nothing.
                cameraParamsOverrideHandle = default;
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority() {
            return InterruptPriority.PrioritySkill;
        }
    }
}
