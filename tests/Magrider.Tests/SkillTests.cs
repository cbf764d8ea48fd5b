/*
 * Entity-state tests for the tank's skills. They cover the Magburner fuel burn, the fuel meter
 * overlay and its sync to non-authority copies, MagRecharge, the spawn state, Scope and the phase
 * jump. Enter puts a state on the tank's EntityStateMachine, and PlayerLoop steps advance it.
 * Posted checks whether a sound event name appears in the events recorded by AkSoundEngine.
 */
using System.Linq;
using EntityStates;
using Magrider.Components;
using Magrider.SkillStates;
using RoR2;
using RoR2.Networking;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

namespace Magrider.Tests {
    public class SkillTests {
        static bool Posted(string e) => AkSoundEngine.postedEvents.Any(p => p.eventName == e);

        static EntityStateMachine Enter(Component tank, EntityState state) {
            var machine = tank.GetComponent<EntityStateMachine>();
            machine.SetState(state);
            return machine;
        }

        [Fact]
        public void MagburnerBurnsFuelWhileHeld() {
            Game.Start();
            var tank = Game.Tank(Vector3.zero);
            tank.inputBank.skill3.down = true;
            var machine = Enter(tank, new Magburner());
            Assert.True(tank.boost && Posted("magrider_engine_boost_loop_start"));
            // Entering boost starts with full fuel at 1.2.
            Assert.Equal(1.2f, Game.Fuel(tank), 4);
            PlayerLoop.Step(30);
            // 30 steps burn 30/90, so fuel drops from 1.2 to about 0.867, a burn of 1/90 per step.
            Assert.Equal(1.2f - 30 / 90f, Game.Fuel(tank), 4);
            tank.inputBank.skill3.down = false;
            PlayerLoop.Step(2);
            // Releasing the key ends the state within 2 steps, turns boost off and posts the stop
            // sound.
            Assert.False(tank.boost || machine.state is Magburner || !Posted("magrider_engine_boost_loop_stop"));
            tank.inputBank.skill3.down = true;
            Enter(tank, new Magburner());
            // While the key is held, the state ends on its own once fuel runs out, within 200
            // steps. At most .014 is left, just above one step's 1/90 burn.
            for(int i = 0; i < 200 && machine.state is Magburner; i++) PlayerLoop.Step();
            Assert.False(tank.boost);
            Assert.InRange(Game.Fuel(tank), 0, .014f);
        }

        [Fact]
        public void FuelMeterRefillsAndShows() {
            Game.Start();
            var tank = Game.Tank(Vector3.zero);
            var copy = Game.Tank(Vector3.right * 10, false);
            var skills = tank.body.skillLocator;
            Content.magburnerDef = skills.utility.skillDef;
            // Two bonus secondary stocks and a scaled, reduced utility cooldown feed into the
            // meter's fill and width.
            skills.secondary.bonusStockFromBody = 2;
            skills.utility.cooldownScale = .5f;
            skills.utility.flatCooldownReduction = .75f;
            var fuel = tank.magFuel;
            var prefab = new GameObject("Overlay", typeof(RectTransform), typeof(ChildLocator));
            new GameObject("Front", typeof(Image)).transform.parent = prefab.transform;
            Game.Set(fuel, "overlayPrefab", prefab);
            Game.Set(fuel, "barWidth", 100f);
            Game.Set(fuel, "barActiveColor", Color.yellow);
            // The disable/enable cycle makes the component run its enable path again with the
            // overlay fields set above.
            fuel.enabled = false;
            fuel.enabled = true;
            var hud = new GameObject("HUD").AddComponent<RoR2.UI.HUD>();
            hud.targetBodyObject = tank.gameObject;
            PlayerLoop.Step(2);
            var image = Assert.Single(hud.mainContainer.GetComponentsInChildren<Image>(false));
            // The test expects this fill, the active colour and a bar width of
            // ln(2.2·(e−1)+1)·barWidth, with barWidth set to 100.
            Assert.Equal((1.5f + 2 * .00625f) / 2.4f, image.fillAmount, 5);
            Assert.Equal(Color.yellow, image.color);
            Assert.Equal(new Vector2(System.MathF.Log(2.2f * (Mathf.Exp(1) - 1) + 1) * 100, 0), image.GetComponentInParent<RectTransform>().sizeDelta);
            fuel.TryConsumeMagFuel(1.2f);
            PlayerLoop.Step(2);
            // After consuming 1.2 the fill drops to (.3 + 3*.00625)/2.4 and the colour becomes the
            // default (all zero).
            Assert.Equal((.3f + 3 * .00625f) / 2.4f, image.fillAmount, 5);
            Assert.Equal(default, image.color);

            // The networked field mirrors the authority tank's fuel.
            Assert.Equal(Game.Fuel(tank), Game.Get(fuel, "networkedFuelRemaining"));
            // The non-authority copy takes its display from the synced value. After 10 steps its
            // KnobL sits at x=-.35.
            Game.Set(copy.magFuel, "networkedFuelRemaining", 1.2f);
            PlayerLoop.Step(10);
            Assert.Equal(-.35f, copy.transform.GetChild(0).Find("KnobL").localPosition.x, 5);
        }

        [Fact]
        public void RechargeCleansesAndRefillsFuel() {
            Game.Start();
            // Server mode is turned on for the server-side paths, such as removing buffs.
            NetworkServer.active = true;
            var tank = Game.Tank(Vector3.zero);
            tank.body.bodyIndex = Main.bodyIndex;
            Content.magburnerDef = tank.body.skillLocator.utility.skillDef;
            var debuff = ScriptableObject.CreateInstance<BuffDef>();
            debuff.isDebuff = true;
            tank.body.AddBuff(debuff);
            // Fuel is drawn down first, so the check at 1.5 shows a refill and not a value carried
            // over.
            tank.magFuel.TryConsumeMagFuel(1.4f);
            var machine = Enter(tank, new MagRecharge());
            Assert.False(tank.body.HasBuff(debuff));
            Assert.True(Posted("magrider_recharge"));
            Assert.Equal(1.5f, Game.Fuel(tank));
            PlayerLoop.Step();
            // The recharge state hands back to the main state after a single step.
            Assert.IsType<GenericCharacterMain>(machine.state);
        }

        [Fact]
        public void SpawnProtectsAndTeleportsIn() {
            Game.Start();
            NetworkServer.active = true;
            // A Run with a teleport effect prefab lets the spawn state create its effect.
            new GameObject("Run").AddComponent<Run>().teleportEffectPrefab = new GameObject("TeleportIn");
            var tank = Game.Tank(Vector3.one);
            var machine = Enter(tank, new MagSpawnState());
            Assert.Equal(TeleportOutController.tpOutMaterial, tank.GetComponentInChildren<CharacterModel>().temporaryOverlays.Single().originalMaterial);
            // The effect is spawned at the tank's position, (1,1,1).
            Assert.Equal(Vector3.one, GameObject.all.Single(g => g.name == "TeleportIn(Clone)").transform.position);
            Assert.True(Posted(SpawnTeleporterState.soundString));
            PlayerLoop.Step(2);
            Assert.IsType<GenericCharacterMain>(machine.state);
            // HiddenInvincibility is still present at 172 steps and gone by 182.
            PlayerLoop.Step(170);
            Assert.True(tank.body.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            PlayerLoop.Step(10);
            Assert.False(tank.body.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
        }

        [Fact]
        public void ScopeZoomsUntilToggledOrReleased() {
            Game.Start();
            Scope.cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            Scope.cameraParams.data.fov = 20;
            var tank = Game.Tank(Vector3.zero);
            var camera = tank.GetComponent<CameraTargetParams>();
            var slot = tank.body.skillLocator.secondary;
            // While scoped, the camera's fov is the scope's 20.
            var machine = Enter(tank, new Scope { activatorSkillSlot = slot });
            Assert.Equal(20, camera.currentCameraParamsData.fov.value);
            // In toggle mode, a second press is claimed and ends the scope, which returns fov to
            // 60.
            tank.inputBank.skill2.PushState(true);
            PlayerLoop.Step(2);
            Assert.True(tank.inputBank.skill2.hasPressBeenClaimed);
            Assert.Equal(60, camera.currentCameraParamsData.fov.value);

            // With toggle off, the scope stays while the key is held and ends on release.
            Config.scopeToggle.configEntry.Value = false;
            Enter(tank, new Scope { activatorSkillSlot = slot });
            PlayerLoop.Step(2);
            Assert.IsType<Scope>(machine.state);
            tank.inputBank.skill2.down = false;
            PlayerLoop.Step(2);
            Assert.IsType<GenericCharacterMain>(machine.state);
        }

        [Fact]
        public void PhaseJumpLeapsStopsAtWallsAndSyncs() {
            var plugin = Game.Start();
            // Windup and winddown are both set to .24, which puts the whole jump inside the
            // 15-step runs used below.
            foreach(var key in new[] { "windup", "winddown" }) plugin.Config.Bind("phasejump", key, 0f).Value = .24f;
            MagPhaseJump.endPointPrefab = new GameObject("EndPoint");
            MagPhaseJump.effectMaterial = new Material();
            var tank = Game.Tank(Vector3.zero);
            PlayerLoop.Step();
            // The body is kinematic so physics does not change the set velocity. The landing point
            // is 17.5 straight ahead despite the downward component.
            tank.rigidbody.isKinematic = true;
            tank.rigidbody.velocity = new Vector3(0, -3, 12);
            var landing = tank.transform.position + new Vector3(0, 0, 17.5f);
            var model = tank.GetComponentInChildren<CharacterModel>();
            var machine = Enter(tank, new MagPhaseJump());
            Assert.Single(model.temporaryOverlays);
            PlayerLoop.Step();
            var endpoint = GameObject.all.Single(g => g.name == "EndPoint(Clone)");
            // The end-point marker appears at the landing point after the first step.
            Assert.Equal(landing, endpoint.transform.position);
            PlayerLoop.Step(14);
            Assert.IsType<MagPhaseJumpWinddown>(machine.state);
            Assert.Equal(landing, tank.transform.position);
            // By winddown the tank is at the landing point, the marker is destroyed and the
            // overlay is cleared.
            Assert.False(endpoint);
            Assert.Empty(model.temporaryOverlays);

            var writer = new NetworkWriter();
            machine.state.OnSerialize(writer);
            var copy = Game.Tank(Vector3.right * 50, false);
            var snapshots = copy.GetComponent<CharacterNetworkTransform>().snapshots;
            // A default snapshot is planted so the check below shows what deserializing does to
            // the copy's snapshot list.
            snapshots.Add(default);
            Enter(copy, new MagPhaseJumpWinddown()).state.OnDeserialize(new NetworkReader(writer.ToArray()));
            // The serialized winddown state moves a non-authority copy to the landing point and
            // leaves exactly one snapshot.
            Assert.Equal(landing, copy.transform.position);
            Assert.Single(snapshots);

            PlayerLoop.Step(15);
            Assert.IsType<GenericCharacterMain>(machine.state);
            var wall = Game.Ground(new Vector3(0, 0, 30), new Vector3(9, 9, 1));
            Enter(tank, new MagPhaseJump());
            PlayerLoop.Step(15);
            var z = tank.transform.position.z;
            // A wall ahead cuts the jump short, to 17.5 + 9.5*.95 along z.
            Assert.Equal(17.5f + 9.5f * .95f, z, 4);
            wall.transform.position = new Vector3(0, 0, z + 2.99f);
            Enter(tank, new MagPhaseJump());
            PlayerLoop.Step(15);
            // With the wall moved 2.99 ahead of the tank, the jump does not move the tank.
            Assert.Equal(z, tank.transform.position.z);
            Object.Destroy(wall);
            // A thin post placed just off to the side does not block, and the full 17.5 jump
            // completes.
            Game.Ground(tank.transform.position + new Vector3(1.985f, 0, 2.985f), new Vector3(1, 9, 1));
            Enter(tank, new MagPhaseJump());
            PlayerLoop.Step(15);
            Assert.Equal(z + 17.5f, tank.transform.position.z, 4);
        }
    }
}
