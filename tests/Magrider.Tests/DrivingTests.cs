/*
 * Drives tanks built by Game.Tank through single physics steps and compares the resulting velocity
 * and spin with fixed expected numbers. Each test starts the plugin, builds tanks, tunes motor
 * fields, feeds input through the input bank or the motor, steps the player loop and reads the
 * rigidbody. Master gives a tank a CharacterMaster with an Inventory and, for a player, a camera
 * rig; an AI master gets no rig and null comes back.
 */
using Magrider.Components;
using MotorAPI;
using RoR2;
using UnityEngine;
using Xunit;

namespace Magrider.Tests;

public class DrivingTests {
    static Vector3 V(float x, float y, float z) => new Vector3(x, y, z);
    /// <summary>
    /// Passes when the two vectors differ by at most 0.01 in length.
    /// </summary>
    static void Near(Vector3 e, Vector3 a) => Assert.InRange((e - a).magnitude, 0, .01f);

    static CameraRigController Master(MagriderController t, bool player = true) {
        var m = new GameObject("Master");
        t.body.master = m.AddComponent<CharacterMaster>();
        m.AddComponent<Inventory>();
        if(!player) return null;
        var rig = new GameObject("Rig").AddComponent<CameraRigController>();
        // The chained assignment gives the same NetworkUser to the player controller and to the
        // rig as its viewer.
        rig.viewer = m.AddComponent<PlayerCharacterMasterController>().networkUser = m.AddComponent<NetworkUser>();
        return rig;
    }

    [Fact]
    public void PlayerThrustsAlongFacingAndStrafesRight() {
        Game.Start();
        var t = Game.Tank(V(0, 50, 0));
        Master(t);
        var m = t.motor;
        m.forwardsMult = 2; m.boostMultAccel = 3; m.strafeAccel = .5f; m.strafeBoostAccel = 2; m.minThrustInput = .4f; m.friction = 6;
        var rb = t.rigidbody;
        // Sets stick input and a forward speed, steps once and returns the horizontal velocity
        // gained in that step; projecting onto the ground plane drops the vertical change from
        // gravity.
        Vector3 Push(float x, float y, float vz) {
            t.inputBank.rawMoveData = new Vector2(x, y);
            rb.velocity = V(0, 0, vz);
            PlayerLoop.Step();
            return Vector3.ProjectOnPlane(rb.velocity, Vector3.up) - V(0, 0, vz);
        }
        Near(V(0, 0, 4 / 3f), Push(0, 1, 0));
        Near(V(2 / 3f, 0, 0), Push(1, 0, 0));
        // The same full input adds less as forward speed grows: 4/3 from rest, 1 at 3.5, 0.8 at
        // 14.
        Near(V(0, 0, 1), Push(0, 1, 3.5f));
        Near(V(0, 0, .5f), Push(0, .5f, 3.5f));
        Near(V(0, 0, .8f), Push(0, 1, 14));
        t.boost = true;
        Near(V(8, 0, 4), Push(1, 1, 0));
        t.body.healthComponent.isInFrozenState = true;
        Near(default, Push(0, 1, 0));
        t.body.healthComponent.isInFrozenState = false;
        // The box top is at y 0.5, so the tank placed at 1.5 sits one unit above it, gets 60 steps
        // to settle, and a coast at speed 3 then loses 0.1.
        Game.Ground(default, V(50, 1, 50));
        rb.position = V(0, 1.5f, 0);
        Push(0, 0, 0);
        PlayerLoop.Step(60);
        Near(V(0, 0, -.1f), Push(0, 0, 3));
    }

    [Fact]
    public void MouseYawTurnsCappedStoredAndReleased() {
        Game.Start();
        var t = Game.Tank(V(0, 50, 0));
        var m = t.motor;
        m.maxYawSpeed = 2; m.minYawInput = .1f; m.maxStoredYaw = 1;
        // Sets the current yaw spin, adds mouse yaw, steps once and returns the new yaw rate.
        float Turn(float yaw, float spin) {
            t.rigidbody.angularVelocity = V(0, spin, 0);
            m.AccumulateYaw(yaw);
            PlayerLoop.Step();
            return t.rigidbody.angularVelocity.y;
        }
        Assert.Equal(.3f, Turn(.3f, 0), .01f);
        Assert.Equal(2.1f, Turn(1, 1.8f), .01f);
        // With no new input, yaw stored in the previous step comes out as 0.5.
        Assert.Equal(.5f, Turn(0, 0), .01f);
        Turn(1, 1.8f);
        // Against stored yaw the other way, a small opposite input gives exactly its own rate, so
        // the stored turn is not added to it.
        Assert.Equal(-.1f, Turn(-.1f, 0), .01f);
    }

    [Fact]
    public void JumpPushesUpRightsAndCostsFuel() {
        Game.Start();
        Game.Ground(default, V(200, 1, 50));
        var t = new MagriderController[6];
        for(int i = 0; i < 6; i++) {
            // Tanks 0 to 3 hang at height 30 and tanks 4 and 5 rest 1.5 over the ground; all are
            // rolled 20 degrees.
            t[i] = Game.Tank(V(20 * i, i < 4 ? 30 : 1.5f, 0));
            t[i].transform.rotation = Quaternion.Euler(0, 0, 20);
            t[i].motor.jumpForce = 1;
            t[i].motor.jumpTorque = 10;
            t[i].motor.maxJumpTorqueAngle = 90;
            Game.Set(t[i], "waxStrength", 10f);
            Master(t[i]);
        }
        t[2].body.inventory.GiveItem(RoR2Content.Items.JumpBoost, 2);
        t[5].body.inventory.GiveItem(RoR2Content.Items.FallBoots);
        Game.Set(t[3].magFuel, "fuelRemaining", 0f);
        PlayerLoop.Step();
        // Tank 1 never presses jump and serves as the reference for a tank that did not jump.
        foreach(var x in t) if(x != t[1]) x.inputBank.jump.PushState(true);
        PlayerLoop.Step();
        // The names do not follow the indexes: b is tank 2 and c is tank 1.
        var (a, b, c, d) = (t[0].rigidbody, t[2].rigidbody, t[1].rigidbody, t[3].rigidbody);
        Assert.True(a.velocity.y > c.velocity.y + .1f);
        Assert.True(a.angularVelocity.z < -.03f);
        Assert.True(b.angularVelocity.z < 2 * a.angularVelocity.z);
        Assert.True(Game.Fuel(t[0]) < 1.5f);
        // Tank 3, with empty fuel, moves and spins just like tank 1.
        Near(c.velocity, d.velocity);
        Near(c.angularVelocity, d.angularVelocity);
        // Fuel set to zero has refilled a little over the two steps.
        Assert.True(Game.Fuel(t[3]) > 0);
        Assert.True(t[5].rigidbody.velocity.y > t[4].rigidbody.velocity.y + .1f);
    }

    [Fact]
    public void AiSteersSprintsAndRightsItself() {
        Game.Start();
        var t = new MagriderController[4];
        for(int i = 0; i < 4; i++) {
            t[i] = Game.Tank(V(20 * i, 50, 0));
            t[i].motor.jumpForce = 1;
            if(i < 3) Master(t[i], false);
            t[i].inputBank.moveVector = V(i == 2 ? .6f : 1, 0, 0);
        }
        t[0].inputBank.aimDirection = V(1, 0, 1).normalized;
        t[1].transform.rotation = Quaternion.Euler(0, 0, 80);
        t[2].transform.rotation = Quaternion.Euler(0, 0, 60);
        PlayerLoop.Step();
        Assert.Equal(.3f, t[0].rigidbody.angularVelocity.y, .01f);
        Assert.Equal(4 / 3f, t[0].rigidbody.velocity.x, .01f);
        Assert.True(t[0].body.isSprinting);
        // Tank 1, rolled 80 degrees, spends fuel, while tank 2 at 60 degrees with only 0.6 input
        // keeps its full 1.5 and does not sprint.
        Assert.True(Game.Fuel(t[1]) < 1.5f);
        Assert.Equal(1.5f, Game.Fuel(t[2]));
        Assert.False(t[2].body.isSprinting);
        // Tank 3 has no master and must neither move sideways nor spin on its own.
        Near(default, Vector3.ProjectOnPlane(t[3].rigidbody.velocity, Vector3.up) + t[3].rigidbody.angularVelocity);
    }

    [Fact]
    public void JumpPadLaunchesOnceAndDragReturnsOnLanding() {
        Game.Start();
        Game.Ground(default, V(50, 1, 50));
        var first = Game.Tank(V(0, 20, 0));
        first.rigidbody.drag = .5f;
        // The test drives a copy, so settings such as drag 0.5 must survive instantiation.
        var t = Object.Instantiate(first.gameObject).GetComponent<MagriderController>();
        Object.Destroy(first.gameObject);
        var rb = t.rigidbody;
        PlayerLoop.Step();
        var pad = new GameObject("Pad").AddComponent<JumpVolume>();
        pad.jumpVelocity = V(0, 20, 5);
        pad.jumpSoundString = "Play_jumpPad";
        pad.SendMessage("OnTriggerStay", t.GetComponent<Collider>());
        Assert.Equal(pad.jumpVelocity, rb.velocity);
        Assert.Equal(0, rb.drag);
        Assert.Contains(AkSoundEngine.postedEvents, e => e.eventName == "Play_jumpPad");
        PlayerLoop.Step(10);
        var v = rb.velocity;
        // A second contact during the same flight leaves the velocity unchanged.
        pad.SendMessage("OnTriggerStay", t.GetComponent<Collider>());
        Assert.Equal(v, rb.velocity);
        PlayerLoop.Step(20);
        Assert.Equal(0, rb.drag);
        rb.position = V(0, 1.5f, 0);
        // Back on the ground, two steps bring the drag back to 0.5.
        PlayerLoop.Step(2);
        Assert.Equal(.5f, rb.drag);
    }

    [Fact]
    public void OutsideForcesGravityAndFlight() {
        Game.Start();
        var t = Game.Tank(V(0, 50, 0));
        Master(t).transform.rotation = Quaternion.Euler(0, 90, 0);
        var rb = t.rigidbody;
        ((IPhysMotor)t).ApplyForceImpulse(new PhysForceInfo { force = V(200, 0, 0) });
        ((IDisplacementReceiver)t).AddDisplacement(V(0, 0, 1));
        // The x part is the force of 200 over the mass of 100.
        Near(V(2, 0, 1.4f), rb.velocity);
        ((ICharacterGravityParameterProvider)t).gravityParameters = new CharacterGravityParameters { environmentalAntiGravityGranterCount = 1 };
        PlayerLoop.Step();
        Near(V(2, 0, 1.4f), rb.velocity);
        ((ICharacterFlightParameterProvider)t).flightParameters = new CharacterFlightParameters { channeledFlightGranterCount = 1 };
        rb.velocity = default;
        t.inputBank.rawMoveData = new Vector2(0, 1);
        PlayerLoop.Step();
        // In flight, forward input pushes along +x, where the rig faces, not +z, where the tank
        // faces.
        Near(V(4 / 3f, 0, 0), rb.velocity);
        Assert.True(t.hover.blockSticky);
    }

    [Fact]
    public void AuthoritySwitchesHoverAndMover() {
        Game.Start();
        var t = Game.Tank(V(0, 50, 0));
        PlayerLoop.Step();
        var rb = t.rigidbody;
        Assert.True(t.hover.enabled && !rb.isKinematic);
        t.netIdentity.hasAuthority = false;
        // Losing authority turns off hover and makes the body kinematic at once, without a step.
        Assert.False(t.hover.enabled || !rb.isKinematic);
        PlayerLoop.Step();
        rb.position += V(1, 0, 0);
        PlayerLoop.Step();
        // One unit moved in one step reads as 60 per second, which a step of 1/60 s gives.
        Near(V(60, 0, 0), t.GetComponent<KccBodyMover>().Velocity);
        t.netIdentity.hasAuthority = true;
        Assert.True(t.hover.enabled && !rb.isKinematic);
    }

    [Fact]
    public void FlipCommandFlipsOwnedTanksOrWarns() {
        Game.Start();
        Assert.Contains("No owned Magriders found", Game.Logged(() => RoR2.Console.SubmitCmd("magrider_flip 2")));
        var a = Game.Tank(V(0, 5, 0)).transform;
        var b = Game.Tank(V(10, 5, 0)).transform;
        a.rotation = Quaternion.Euler(0, 90, 0);
        b.rotation = Quaternion.Euler(0, 90, 180);
        PlayerLoop.Step();
        // With argument 2, tank a ends upside down and two units higher, and tank b, already
        // upside down, ends upright.
        RoR2.Console.SubmitCmd("magrider_flip 2");
        Near(V(0, 7, 0), a.position);
        Near(Vector3.right, a.forward);
        Near(Vector3.down, a.up);
        Near(Vector3.up, b.up);
        // Without an argument, a is turned upright and stays at the same height.
        RoR2.Console.SubmitCmd("magrider_flip");
        Near(V(0, 7, 0), a.position);
        Near(Vector3.up, a.up);
    }
}
