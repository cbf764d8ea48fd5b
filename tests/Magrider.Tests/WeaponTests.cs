/*
 * Tests for the weapons, ramming, horn, camera and generated network serialization. Tank starts a
 * game with one tank at y=1, aiming from its own transform. It installs an inactive projectile
 * prefab with a child ghost anchor as the projectile for both weapons. Player gives the body a
 * master and a NetworkUser so that player-only paths run. Shots collects active projectiles, Part
 * finds a model transform by name, Sounds filters posted sound events, and Near compares vectors
 * within 0.01. Step is the statically imported PlayerLoop.Step.
 */
using System.Linq;
using EntityStates;
using Magrider.Components;
using Magrider.SkillStates.Weapon;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static UnityEngine.PlayerLoop;
using static Xunit.Assert;
using static Unity.GeneratedNetworkCode;

namespace Magrider.Tests;

public class WeaponTests {
    static MagriderController Tank(bool authority = true, float attackSpeed = 1) {
        Game.Start();
        var c = Game.Tank(Vector3.up, authority);
        c.body.aimOriginTransform = c.transform;
        c.body.attackSpeed = attackSpeed;
        var p = new GameObject("", typeof(ProjectileController), typeof(ProjectileDamage));
        // Kept inactive so the prefab itself never appears in Shots, which only counts active
        // objects.
        p.SetActive(false);
        new GameObject().transform.parent = p.transform;
        p.AddComponent<MagriderProjectile>().ghostAnchor = p.transform.GetChild(0);
        Blaster.projectilePrefab = Cannon.projectilePrefab = p;
        return c;
    }

    static NetworkUser Player(MagriderController c) {
        c.body.master = new GameObject("", typeof(PlayerCharacterMasterController), typeof(Inventory)).AddComponent<CharacterMaster>();
        return c.body.master.playerCharacterMasterController.networkUser = New<NetworkUser>();
    }

    static ProjectileDamage[] Shots() => GameObject.all.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<ProjectileDamage>()).Where(d => d).ToArray();
    static Transform Part(string name) => GameObject.all.First(g => g.name == name).transform;
    static T New<T>() where T : Component => new GameObject().AddComponent<T>();
    static string[] Sounds(string part) => AkSoundEngine.postedEvents.Select(e => e.eventName).Where(n => n.Contains(part)).ToArray();
    static void Near(Vector3 a, Vector3 b) => True(Vector3.Distance(a, b) < 1e-2f);

    [Fact]
    public void BlasterFiresAndLuminousShotStacks() {
        var c = Tank(attackSpeed: 2);
        NetworkServer.active = true;
        Player(c);
        // The IncreasePrimaryDamage item is given so the shots can be checked for its buff stacks.
        c.body.inventory.GiveItem(DLC2Content.Items.IncreasePrimaryDamage);
        c.inputBank.aimDirection = Vector3.right;
        var esm = c.GetComponent<EntityStateMachine>();
        for(int i = 0; i < 3; i++) esm.SetState(new Blaster());
        var shots = Shots();
        // Each shot deals 6.5 × body damage with force 90, and spawns at the aim origin (up)
        // facing the aim direction.
        All(shots, s => Equal((c.body.damage * 6.5f, 90f), (s.damage, s.force)));
        Near(Vector3.up, shots[2].transform.position);
        Near(Vector3.right, shots[2].transform.forward);
        // Three shots leave 2 stacks of the item's buff.
        Equal((3, 2), (shots.Length, c.body.GetBuffCount(DLC2Content.Buffs.IncreasePrimaryDamageBuff)));
        Step(3);
        // At attack speed 2 the last Blaster is still running after 3 steps and has ended by 6.
        IsType<Blaster>(esm.state);
        Step(3);
        IsType<GenericCharacterMain>(esm.state);
    }

    [Fact]
    public void CannonFiresAndReloadsChainUntilFull() {
        var c = Tank(attackSpeed: 2);
        var esm = c.GetComponent<EntityStateMachine>();
        esm.SetState(new Cannon());
        // A cannon shot deals 11 × body damage with force 270, and the state ends between 4 and 6
        // steps at attack speed 2.
        Equal((c.body.damage * 11, 270f), (Shots()[0].damage, Shots()[0].force));
        Step(4);
        IsType<Cannon>(esm.state);
        Step(2);
        IsType<GenericCharacterMain>(esm.state);
        var primary = c.GetComponent<SkillLocator>().primary;
        foreach(var (reload, steps) in new (EntityState, int)[] { (new CannonReload(), 41), (new BlasterReload(), 20) }) {
            AkSoundEngine.postedEvents.Clear();
            primary.stock = 1;
            esm.SetState(reload);
            // Stock is unchanged at 1 one step before a reload's length. After 2·steps+1 steps in
            // total it is full at 3, so reloads chain one round at a time.
            Step(steps - 1);
            Equal(1, primary.stock);
            Step(steps + 2);
            Equal(3, primary.stock);
            IsType<GenericCharacterMain>(esm.state);
            // Only the blaster reload posts the load and load-end sounds.
            Equal(reload is BlasterReload ? new[] { "Play_bandit2_R_load", "Play_bandit2_R_load_end" } : [], Sounds("bandit2"));
        }
    }

    [Fact]
    public void GhostEasesBackFromTheBarrel() {
        var c = Tank();
        c.inputBank.aimDirection = Vector3.right;
        var barrel = Part("BarrelExit").position;
        c.GetComponent<EntityStateMachine>().SetState(new Cannon());
        var shot = Shots()[0].transform;
        Step();
        // After one step the ghost child sits 0.5 from the barrel exit along the shot's path.
        Near(barrel + (shot.position - barrel).normalized * 0.5f, shot.GetChild(0).position);
    }

    [Fact]
    public void ShotRollsAndRecoilsTheBarrel() {
        // A non-authority tank spawns no projectiles locally but still animates its cannon.
        var c = Tank(false, 2);
        var aim = c.inputBank.aimDirection = new Vector3(0, 1, 2).normalized;
        var pitch = Part("CannonPitch");
        var roll = Part("BarrelAction");
        c.GetComponent<EntityStateMachine>().SetState(new Cannon());
        Empty(Shots());
        Step(3);
        // Pitch lags the aim after 3 steps. The barrel has rolled more than 30 degrees by step 30,
        // and by step 60 roll is back to identity with pitch on the aim.
        True(Vector3.Angle(pitch.forward, aim) > 0.5f);
        Step(27);
        True(Quaternion.Angle(roll.localRotation, Quaternion.identity) > 30);
        Step(30);
        Equal(Quaternion.identity, roll.localRotation);
        Near(aim, pitch.forward);
    }

    [Fact]
    public void RammingHitsFastEnemiesOncePerCooldown() {
        var c = Tank();
        NetworkServer.active = true;
        Game.Set(c, "collisionSoundName", "hit");
        HealthComponent Target(TeamIndex team = TeamIndex.Monster) {
            var g = new GameObject("", typeof(BoxCollider), typeof(CharacterBody), typeof(HurtBox));
            g.AddComponent<Rigidbody>().mass = 100;
            g.AddComponent<TeamComponent>().teamIndex = team;
            return g.GetComponent<HurtBox>().healthComponent = g.AddComponent<HealthComponent>();
        }
        // Three monster targets and one ally target, each starting at 100 health.
        HealthComponent a = Target(), b = Target(), d = Target(), ally = Target(TeamIndex.Player);
        void Hit(Component o, float speed) => c.SendMessage("OnCollisionEnter", new Collision(o.GetComponent<Collider>(), Vector3.back * speed, default, new ContactPoint { point = Vector3.one }));
        float[] Health() => new[] { a, b, d, ally }.Select(h => h.health).ToArray();
        // A ram at speed 20 deals .7 × damage × 20, and x is what a single hit leaves.
        float hit = c.body.damage * .7f * 20, x = 100 - hit;
        // Hitting a twice inside the cooldown damages it once. The ally is never damaged, and d at
        // speed 14 takes nothing from the collision.
        Hit(a, 20);
        Hit(a, 20);
        Hit(ally, 20);
        Hit(d, 14);
        var mini = New<MagriderCollisionMini>();
        Game.Set(mini, "parentCollision", c.collision);
        c.rigidbody.velocity = Vector3.forward * 20;
        // With the tank moving at 20, b and d enter the mini trigger. d is damaged only via this
        // path, within 3 steps.
        foreach(var h in new[] { b, d }) mini.SendMessage("OnTriggerEnter", h.GetComponent<Collider>());
        Hit(b, 20);
        Equal(new[] { x, x, 100, 100 }, Health());
        // The rammed 100-mass target is pushed to a z speed of 10.
        Equal(10, a.GetComponent<Rigidbody>().velocity.z, 3);
        Step(3);
        Equal(new[] { x, x, x, 100 }, Health());
        Step(11);
        // 14 steps after the first hit on a, it can be hit again. By then 5 hit sounds have been
        // posted, the first one at the contact point.
        Hit(a, 20);
        Equal((x - hit, 5), (a.health, Sounds("hit").Length));
        Near(Vector3.one, AkSoundEngine.postedEvents.First(e => e.eventName == "hit").gameObject.transform.position);
        var copy = Game.Tank(Vector3.zero, false);
        Game.Set(copy, "collisionSoundName", "hit");
        NetworkServer.active = false;
        // Invoking the sound RPC on a copy with the server off plays the sound there too.
        typeof(MagriderController).GetMethod("RpcPlayCollisionSound", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(copy, new object[] { Vector3.one, 1f });
        Equal(6, Sounds("hit").Length);
    }

    [Fact]
    public void HornKeyPlaysAVariantThenWaitsItsCooldown() {
        var c = Tank();
        Player(c);
        // A fixed seed makes the first variant Colossus_5.
        RoR2Application.rng = new Xoroshiro128Plus(3);
        // Pressing again 200 steps after a honk is still on cooldown, and a press 10 steps later
        // plays.
        foreach(var (wait, count) in new[] { (0, 1), (200, 1), (10, 2) }) {
            Step(wait);
            Input.Press(KeyCode.X);
            Step();
            Equal(count, Sounds("horn").Length);
        }
        Equal("magrider_horn_Colossus_5", Sounds("horn")[0]);
        var copy = Game.Tank(Vector3.zero, false);
        // The honk RPC plays a horn sound on the copy's own object.
        typeof(MagriderController).GetMethod("RpcPlayHonk", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(copy, new object[] { 2, 5 });
        Equal((3, copy.gameObject), (Sounds("horn").Length, AkSoundEngine.postedEvents.Last().gameObject));
        var rig = New<CameraRigController>();
        // Changing the horn name with a camera rig present posts a Bus variant on the rig's
        // object.
        Config.hornName.configEntry.Value = MagriderHorn.HornName.Bus;
        StartsWith("magrider_horn_Bus_", Sounds("horn")[3]);
        Same(rig.gameObject, AkSoundEngine.postedEvents.Last().gameObject);
    }

    [Fact]
    public void RigOnTheTankUsesTheMagriderCamera() {
        var c = Tank();
        var rig = New<CameraRigController>();
        rig.viewer = Player(c);
        rig.target = c.gameObject;
        var other = New<CameraRigController>();
        other.target = new GameObject();
        void Look(float x, float y) {
            rig.userLookInput = new Vector2(x, y);
            Step();
        }
        Look(0, -100);
        Step(59);
        // A rig targeting the tank with a player viewer switches to the Magrider camera, while
        // another rig stays in spectator mode.
        Equal((CameraModeMagrider.playerCamera, RoR2.CameraModes.CameraModePlayerBasic.spectator), (rig.cameraMode, other.cameraMode));
        // After looking down and 60 steps, the camera pitches 40 down, the cannon follows it, and
        // the camera sits 4.249 from a point 1.6 above the tank.
        Near(Quaternion.Euler(40, 0, 0) * Vector3.forward, rig.transform.forward);
        Near(rig.transform.forward, Part("CannonPitch").forward);
        Equal(4.249f, Vector3.Distance(rig.transform.position, c.transform.position + Vector3.up * 1.6f), 2);
        c.inputBank.rawMoveData = new Vector2(0, 1);
        // While moving forward, looking up by 10 brings the pitch to 30.
        Look(0, 10);
        Near(Quaternion.Euler(30, 0, 0) * Vector3.forward, rig.transform.forward);
        c.inputBank.rawMoveData = default;
        // A wall behind the tank on layer 1 pulls the camera in to z between -2.5 and -2.35.
        Game.Ground(Vector3.back * 3, new Vector3(20, 20, 1)).layer = 1;
        Look(0, 0);
        InRange(rig.transform.position.z, -2.5f, -2.35f);
        Look(9, 0);
        Look(0, 0);
        // A horizontal look of 9 turns the tank at 1/3 around y.
        Equal(1 / 3f, c.rigidbody.angularVelocity.y, 2);
        c.transform.rotation = Quaternion.Euler(0, 0, 30);
        Step();
        // Rolling the tank 30 degrees rolls the camera with it (right.y = sin 30 = .5), unless
        // tpCameraRotate is off.
        Equal(.5f, rig.transform.right.y, 2);
        Config.tpCameraRotate.configEntry.Value = false;
        Step();
        Equal(0, rig.transform.right.y, 2);
        c.rigidbody.angularVelocity = Vector3.zero;
        foreach(var yaw in new[] { 0f, 180f }) {
            c.transform.rotation = Quaternion.Euler(-30, yaw, 0);
            Step();
            // With the tank pitched -30, the camera faces 10 down for both yaws.
            Near(Quaternion.Euler(10, yaw, 0) * Vector3.forward, rig.transform.forward);
        }
    }

    [Fact]
    public void PhysForceInfoRoundTrips() {
        var w = new NetworkWriter();
        // The generated writer and reader must carry the force and a negative flags value through
        // unchanged.
        _WritePhysForceInfo_None(w, new PhysForceInfo { force = Vector3.one, _flags = -5 });
        var r = _ReadPhysForceInfo_None(new NetworkReader(w.ToArray()));
        Equal((Vector3.one, -5), (r.force, r._flags));
    }
}
