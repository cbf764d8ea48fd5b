/*
 * Patches the game so the Magrider body gets its own armor, ammo-pack, nova-visual and
 * lift-gravity behavior, and leaves every other body on the original code. Every hook compares the
 * affected body's bodyIndex with Main.bodyIndex, which Main sets once the body catalog is ready.
 * The IL hooks look for an instruction pattern and log an error without changing anything if it is
 * not found.
 */
using BepInEx;
using Lanrania;
using EntityStates.VagrantNovaItem;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using RoR2;
using System;
using System.Linq;
using UnityEngine;

namespace Magrider {
    [Hook]
    internal static class Hooks {

        #region Armor plates
        /// <summary>
        /// The cursor finds the armorPlate field load, then steps back to the Mathf.Max call before
        /// it. The code emitted below runs right before that call, on the value it clamps.
        /// </summary>
        [Hook(typeof(HealthComponent), nameof(HealthComponent.TakeDamageProcess))]
        static void AddArmorPLates_IL_HealthComponent_TakeDamage(ILContext il) {
            ILCursor c = new ILCursor(il);
            if(!c.TryGotoNext(x => x.MatchLdfld<HealthComponent.ItemCounts>(nameof(HealthComponent.ItemCounts.armorPlate)))
                || !c.TryGotoPrev(x => x.MatchCallOrCallvirt(typeof(Mathf), nameof(Mathf.Max)))) {
                log.LogErrorCaller(c, "failed to il add armor plates");
                return;
            }
            // Gives 2 plus the body level times Config.flatArmorPerLevel for Magrider and 0
            // otherwise. For example, with a per-level value of 0.5 at level 10, it gives 2 + 5 =
            // 7.
            static float func(HealthComponent healthComponent) {
                if(healthComponent.body.bodyIndex == Main.bodyIndex) {
                    return 2f + healthComponent.body.level * Config.flatArmorPerLevel;
                } 
                else {
                    return 0;
                }
            }
            // Subtract func(this) from the value that Mathf.Max then clamps to at least one.
            c.Emit(OpCodes.Ldarg_0);
            c.EmitDelegate(func);
            c.Emit(OpCodes.Sub);
        }
        #endregion

        #region Magfuel on ammo pack
        [Hook(typeof(GenericSkill), nameof(GenericSkill.CanApplyAmmoPack))]
        static bool ApplyAmmoPack_On_GenericSkill_CanApplyAmmoPack(Func<GenericSkill, bool> orig, GenericSkill self) {
            if(self.characterBody.bodyIndex != Main.bodyIndex) {
                return orig(self);
            }

            var skill = self.skillDef;
            if(skill == Content.cannonDef || skill == Content.blasterDef) {
                // Adds one charge and caps it at maxStock, so 3 of 3 stays 3.
                self.stock = Mathf.Min(self.stock + 1, self.maxStock);
            }
            else if(skill == Content.magburnerDef) {
                self.GetComponent<Magrider.Components.MagFuel>().RefillMagFuel();
            }
            else {
                return orig(self);
            }
            return false;
        }
        #endregion

        #region No nova visuals on body
        [Hook(typeof(BaseVagrantNovaItemState), nameof(BaseVagrantNovaItemState.FindAttachedBodyMainRenderer))]
        static SkinnedMeshRenderer DisableParticles_On_BaseVagrantNovaItemState_FindAttachedBodyMainRenderer(Func<BaseVagrantNovaItemState, SkinnedMeshRenderer> orig, BaseVagrantNovaItemState self) {
            // The Unity bool check on attachedBody skips bodies that are null or destroyed. For
            // Magrider the spark effect is destroyed and no renderer is returned, so no nova
            // visuals attach to the body.
            if(self.attachedBody && self.attachedBody.bodyIndex == Main.bodyIndex) {
                UnityEngine.Object.Destroy(self.chargeSparks);
                return null;
            }
            return orig(self);
        }
        #endregion

        #region Apply/remove antigrav in vertical lift
        [Hook(typeof(VerticalLift), nameof(VerticalLift.SafeOnTriggerEnter))]
        [Hook(typeof(VerticalLift), nameof(VerticalLift.SafeOnTriggerExit))]
        static void ApplyAntiGrav_IL_VerticalLift_Trigger(ILContext il) {
            ILCursor c = new ILCursor(il);
            // The first local of type CharacterMotor is the variable the match below looks for.
            VariableDefinition cmotorvar = il.Body.Variables.FirstOrDefault(a => a.VariableType.Is(typeof(CharacterMotor)));

            ILLabel falselabel = null;
            // AfterLabel puts emitted code after the labels that point at the ldloc, so branches
            // into the motor check also go through it.
            if(cmotorvar == null || !c.TryGotoNext(
                MoveType.AfterLabel,
                a => a.MatchLdloc(cmotorvar.Index),
                a => a.MatchCall(typeof(UnityEngine.Object), "op_Implicit"),
                a => a.MatchBrfalse(out falselabel))) {
                log.LogErrorCaller(c, "vertical lift");
                return;
            }

            // gravityParameters is read as a copy, changed and assigned back, because changing the
            // copy alone would not reach the controller. Enter adds 1 granter and exit removes 1,
            // so the count stays balanced when every enter has a matching exit.
            void try_add_antigrav(Collider other, int anti_grav_count) {
                if(other.TryGetComponent(out Components.MagriderController controller)) {
                    CharacterGravityParameters gravityparams = controller.gravityParameters;
                    gravityparams.environmentalAntiGravityGranterCount += anti_grav_count;
                    controller.gravityParameters = gravityparams;
                }
            }

            // label2 is the motor check. Stepping back one instruction puts the emitted code ahead
            // of the instruction just before that check.
            ILLabel label2 = c.MarkLabel();
            c.Index--;
            // Brtrue takes the value that this instruction would have consumed. A true value jumps
            // straight to the motor check.
            c.Emit(OpCodes.Brtrue, label2);
            c.Emit(OpCodes.Ldarg_1);
            // The method name chooses +1 for SafeOnTriggerEnter and -1 for SafeOnTriggerExit. Any
            // other method throws while it is being patched.
            c.Emit(il.Method.Name.Contains("OnTriggerEnter") ? OpCodes.Ldc_I4_1 : (
                    il.Method.Name.Contains("OnTriggerExit") ? OpCodes.Ldc_I4_M1 : throw new Exception("undefined method: " + il.Method.Name)
                ));
            c.EmitDelegate(try_add_antigrav);
            // Pushes 0 in place of the consumed value, so the original instruction then receives a
            // false value.
            c.Emit(OpCodes.Ldc_I4_0);
        }
        #endregion

    }
}
