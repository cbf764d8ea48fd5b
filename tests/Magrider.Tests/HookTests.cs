/*
 * Tests for the mod's runtime hooks on game methods. Start builds two tanks and registers both as
 * body prefabs. After finds an applied IL hook by its target method name and cuts a slice of the
 * emitted instructions next to an anchor. It then takes the first ldc.i4 operand in that slice as
 * an index into the hook's delegate table to recover the injected delegate. The tests invoke that
 * delegate directly on tanks or colliders, and Ops turns the slice into an opcode string that
 * fixes the exact shape of the emitted IL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EntityStates.VagrantNovaItem;
using Magrider.Components;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using RoR2;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Magrider.Tests {
    public class HookTests {
        /// <summary>
        /// Builds the tank at the origin and a second tank 10 units along x. The second one is
        /// renamed OtherBody so that the two prefabs registered in BodyCatalog have different
        /// names.
        /// </summary>
        static (MagriderController tank, MagriderController other) Start() {
            Game.Start();
            var tank = Game.Tank(Vector3.zero);
            var other = Game.Tank(new Vector3(10, 0, 0));
            other.gameObject.name = "OtherBody";
            BodyCatalog.SetBodyPrefabs(new[] { other.gameObject, tank.gameObject });
            return (tank, other);
        }

        /// <summary>
        /// Returns the n instructions that follow the index picked by anchor, together with the
        /// delegate embedded there. Single throws unless exactly one applied IL hook targets a
        /// method of that name. First throws if the slice contains no ldc.i4 to serve as the
        /// delegate index.
        /// </summary>
        static (Instruction[] ins, Delegate d) After(string target, Func<List<Instruction>, int> anchor, int n) {
            var hook = ILHook.applied.Single(h => h.target.Name == target);
            var ins = hook.instructions.Skip(anchor(hook.instructions.ToList()) + 1).Take(n).ToArray();
            return (ins, hook.delegates[(int)ins.First(x => x.OpCode == OpCodes.Ldc_I4).Operand]);
        }

        /// <summary>
        /// Space-joined opcode names, for example "ldarg.0 ldc.i4 call sub call", used to compare
        /// emitted IL shape.
        /// </summary>
        static string Ops(IEnumerable<Instruction> ins) => string.Join(" ", ins.Select(x => x.OpCode.Name));

        [Fact]
        public void ArmorPlatesSubtractTheTanksFlatArmorBeforeTheClampToOne() {
            var (tank, other) = Start();
            tank.body.level = 10;
            // FindLastIndex searches backwards from the first armorPlate load for the nearest
            // Mathf.Max call. The slice starts 4 before that call and takes 5, so it ends on the
            // Max call itself. The expected shape is: load this, push the delegate index, call the
            // delegate, subtract, then clamp.
            var (ins, armor) = After("TakeDamageProcess", l => l.FindLastIndex(l.FindIndex(x => x.MatchLdfld<HealthComponent.ItemCounts>("armorPlate")), x => x.MatchCallOrCallvirt(typeof(Mathf), "Max")) - 5, 5);
            Assert.Equal("ldarg.0 ldc.i4 call sub call", Ops(ins));
            // At level 10 the tank's delegate yields 6 (checked to 4 decimal places). For the
            // other body it yields 0, which leaves the subtraction with no effect.
            Assert.Equal(6f, (float)armor.DynamicInvoke(tank.body.healthComponent), 4);
            Assert.Equal(0f, armor.DynamicInvoke(other.body.healthComponent));
        }

        [Fact]
        public void IlHookOnATargetWithoutItsInstructionsLeavesItAndLogsTheHook() {
            Start();
            var target = typeof(HealthComponent).GetMethod("TakeDamage");
            foreach(var hook in new[] { "AddArmorPLates_IL_HealthComponent_TakeDamage", "ApplyAntiGrav_IL_VerticalLift_Trigger" }) {
                // A hook that changes nothing gives the baseline instruction list to compare
                // against.
                var plain = new ILHook(target, _ => { });
                ILHook patched = null;
                var output = Game.Logged(() => patched = new ILHook(target, typeof(Hooks).GetMethod(hook, BindingFlags.NonPublic | BindingFlags.Static).CreateDelegate<ILContext.Manipulator>()));
                Assert.Equal(Ops(plain.instructions), Ops(patched.instructions));
                Assert.Contains(hook, output);
            }
        }

        [Fact]
        public void AmmoPacksStockTheTanksGunsAndRefillItsFuel() {
            var (tank, other) = Start();
            var skills = tank.body.skillLocator;
            var cannon = skills.primary;
            var foreign = other.body.skillLocator.primary;
            // The foreign slot gets the same skill def as the tank's cannon, so the only
            // difference between them is which body owns the slot.
            Content.cannonDef = foreign.skillDef = cannon.skillDef;
            Content.magburnerDef = skills.utility.skillDef;
            cannon.stock = foreign.stock = 1;
            // On the tank's cannon the call returns false but still adds a round, taking stock
            // from 1 to 2. At stock 3 it adds nothing.
            Assert.False(cannon.CanApplyAmmoPack());
            Assert.Equal(2, cannon.stock);
            cannon.stock = 3;
            Assert.False(cannon.CanApplyAmmoPack());
            Assert.Equal(3, cannon.stock);
            // The same def on another body keeps the normal result and leaves the stock untouched.
            Assert.True(foreign.CanApplyAmmoPack());
            Assert.Equal(1, foreign.stock);
            skills.secondary.stock = 0;
            Assert.True(skills.secondary.CanApplyAmmoPack());
            var fuel = tank.magFuel;
            // One full Magburner duration empties the fuel, as the failed 0.01 draw shows. The
            // utility slot then refuses the pack, yet the fuel is refilled, so a second full draw
            // succeeds.
            Assert.True(fuel.TryConsumeMagFuel(Config.magburnerDuration));
            Assert.False(fuel.TryConsumeMagFuel(.01f));
            Assert.False(skills.utility.CanApplyAmmoPack());
            Assert.True(fuel.TryConsumeMagFuel(Config.magburnerDuration));
        }

        [Fact]
        public void NovaChargeShowsNoSparksOnTheTank() {
            var (tank, other) = Start();
            var renderer = other.GetComponent<ModelLocator>().modelTransform.gameObject.AddComponent<SkinnedMeshRenderer>();
            tank.GetComponent<ModelLocator>().modelTransform.gameObject.AddComponent<SkinnedMeshRenderer>();
            var state = new BaseVagrantNovaItemState { attachedBody = tank.body, chargeSparks = new GameObject("Sparks") };
            // For the tank the renderer lookup returns null and the sparks object is destroyed,
            // which makes Unity's bool check false. Another body gets its own renderer back and
            // keeps its sparks.
            Assert.Null(state.FindAttachedBodyMainRenderer());
            Assert.False(state.chargeSparks);
            state = new BaseVagrantNovaItemState { attachedBody = other.body, chargeSparks = new GameObject("Sparks") };
            Assert.Same(renderer, state.FindAttachedBodyMainRenderer());
            Assert.True(state.chargeSparks);
        }

        [Fact]
        public void VerticalLiftsTurnTheTanksGravityOffAndOn() {
            var (tank, _) = Start();
            var collider = tank.GetComponent<BoxCollider>();
            foreach(var (method, op, count) in new[] { ("SafeOnTriggerEnter", "ldc.i4.1", 1), ("SafeOnTriggerExit", "ldc.i4.m1", -1) }) {
                // The anchor is the TryGetComponent call, and the 8 instructions after it are the
                // injected block. The op pushes +1 on enter and -1 on exit.
                var (ins, lift) = After(method, l => l.FindIndex(x => x.MatchCallOrCallvirt(typeof(Component), "TryGetComponent")), 8);
                Assert.Equal($"brtrue ldarg.1 {op} ldc.i4 call ldc.i4.0 brfalse.s ldloc.0", Ops(ins));
                // The brtrue jumps to the ldloc.0 at the end of the block, so when TryGetComponent
                // succeeds the injected call is skipped.
                Assert.Same(ins[7], ins[0].Operand);
                // An unrelated collider must leave gravity as it was. The tank's own collider
                // turns gravity off on enter (+1) and back on on exit (-1).
                lift.DynamicInvoke(new GameObject().AddComponent<BoxCollider>(), count);
                Assert.Equal(count > 0, tank.rigidbody.useGravity);
                lift.DynamicInvoke(collider, count);
                Assert.Equal(count < 0, tank.rigidbody.useGravity);
            }
        }

        [Fact]
        public void SceneChangeHoldsTheFuelSyncForFiveSeconds() {
            var (tank, other) = Start();
            // The other tank is removed so the main tank is the last one; destroying it at the end
            // must remove the scene hook.
            Object.Destroy(other.gameObject);
            var fuel = tank.magFuel;
            bool scene(Hook h) => h.target.Name == "ChangeSceneImplementation";
            float sent() => (float)Game.Get(fuel, "networkedFuelRemaining");
            Assert.DoesNotContain(Hook.applied, scene);
            // The ChangeSceneImplementation hook appears only after the first loop step, not when
            // the tanks are created.
            PlayerLoop.Step();
            Assert.Contains(Hook.applied, scene);
            PlatformSystems.networkManager.ChangeSceneImplementation("next");
            Assert.Equal("next", PlatformSystems.networkManager.networkSceneName);
            // -1 marks the networked fuel value, so the test can see when syncing overwrites it
            // again.
            Game.Set(fuel, "networkedFuelRemaining", -1f);
            // After a scene change the value is still -1 at 295 steps and has been replaced by
            // 305. These two checks bracket the 300-step hold that the test name calls five
            // seconds.
            PlayerLoop.Step(295);
            Assert.Equal(-1f, sent());
            PlayerLoop.Step(10);
            Assert.True(sent() > 0);
            Object.Destroy(tank.gameObject);
            Assert.DoesNotContain(Hook.applied, scene);
        }
    }
}
