/*
 * Physics tests of the hover component, driven one PlayerLoop step at a time. The first test fixes
 * exact per-step velocity changes for lift, damping, grounded portion, gravity multiplier and
 * stick force. The second checks that frozen or airborne tanks get no lift. It also checks that
 * all hovers share a single MagriderHoverSystem runner, which exists only while a hover does.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Magrider.Tests {
    public class HoverTests {
        [Fact]
        public void HoverLiftsDampsAndGroundsTheTank() {
            Game.Start();
            var size = new Vector3(50, 1, 50);
            // A floor whose top is at y=0, and a 1-thick ceiling slab centred at y=5, so its
            // underside is at 4.5.
            Game.Ground(new Vector3(0, -.5f, 0), size);
            Game.Ground(new Vector3(0, 5, 0), size);
            var tank = Game.Tank(new Vector3(0, .5f, 0));
            var rb = tank.rigidbody;
            var hover = tank.hover;
            var turn = Quaternion.identity;
            // Resets pose, spin and velocity before stepping, so each assert measures steps from a
            // known state rather than from the previous one.
            Vector3 Step(float x, float y, float vy, int steps = 1) {
                rb.position = new Vector3(x, y, 0);
                rb.rotation = turn;
                rb.angularVelocity = Vector3.zero;
                rb.velocity = new Vector3(0, vy, 0);
                PlayerLoop.Step(steps);
                return rb.velocity;
            }
            // At 0.5 above the floor a single step lifts the tank, and all of it counts as
            // grounded.
            Assert.True(Step(0, .5f, 0).y > 0);
            Assert.Equal(1, hover.groundedPortion);
            // Released at 1.8, the tank settles after 600 steps at height 1 with no vertical
            // speed, so the motion is damped and not oscillating.
            Step(0, 1.8f, 0, 600);
            Assert.Equal(1, rb.position.y, .02);
            Assert.Equal(0, rb.velocity.y, .01);
            // At x=25 the tank sits on the edge of the 50-wide floor. Half of it counts as
            // grounded, and that is still enough for isGrounded.
            Step(25, 1, 0);
            Assert.Equal(.5f, hover.groundedPortion);
            Assert.True(tank.isGrounded);
            foreach(var roll in new[] { 60, 0 }) {
                turn = Quaternion.Euler(0, 0, roll);
                // Off the floor at x=100, whether rolled 60 or level, one step changes vy by
                // -2*9.81/60 ≈ -0.327. The tank gets no lift and is not grounded.
                Assert.Equal(-2 * 9.81f / 60, Step(100, 1, 0).y, 4);
                Assert.Equal(0, hover.groundedPortion);
                Assert.False(tank.isGrounded);
            }

            hover.gravMult = 1;
            // With gravMult at 1 and the tank at rest height 1, rising at 1 loses 2*2.5/60 per
            // step while falling at 1 gains only 2.5/60. Upward motion is damped twice as hard as
            // downward motion.
            Assert.Equal(-2 * 2.5f / 60, Step(0, 1, 1).y - 1, 4);
            Assert.Equal(2.5f / 60, Step(0, 1, -1).y + 1, 4);
            turn = Quaternion.Euler(0, 0, 180);
            hover.stickStrength = 10;
            // Upside down at y=3 under the ceiling with stickStrength 10, one step must give
            // exactly this combination of the stick term and the two gravity terms.
            Assert.Equal((3 * 10 * .5f * 2 - 9.81f * 4 / 9 - 9.81f) / 60, Step(0, 3, 0).y, 4);
        }

        [Fact]
        public void HoversKeepToTheirOwnSlicesAndShareOneRunner() {
            Game.Start();
            // Counts runner objects by name across every GameObject.
            int runners() => GameObject.all.Count(g => g.name == "MagriderHoverSystem");
            Assert.Equal(0, runners());
            Game.Ground(new Vector3(0, -.5f, 0), new Vector3(50, 1, 50));
            var frozen = Game.Tank(new Vector3(0, .5f, 0));
            frozen.body.healthComponent.isInFrozenState = true;
            var high = Game.Tank(new Vector3(10, 3, 0));
            var low = Game.Tank(new Vector3(-10, .5f, 0));
            // Three tanks share one runner.
            Assert.Equal(1, runners());
            PlayerLoop.Step();
            Assert.True(low.rigidbody.velocity.y > 0);
            Assert.Equal(1, low.hover.groundedPortion);
            foreach(var tank in new[] { frozen, high }) {
                // Both the frozen tank and the one at y=3 get only gravity, -2*9.81/60 per step,
                // and zero grounded portion.
                Assert.Equal(-2 * 9.81f / 60, tank.rigidbody.velocity.y, 4);
                Assert.Equal(0, tank.hover.groundedPortion);
            }
            Object.Destroy(frozen.gameObject);
            Object.Destroy(high.gameObject);
            // The runner outlives the removed hovers while one is left, and goes when the last one
            // is destroyed.
            Assert.Equal(1, runners());
            Object.Destroy(low.gameObject);
            Assert.Equal(0, runners());
            // The last hover leaves and comes back within one frame: it joins a new runner that lives on.
            var back = Game.Tank(new Vector3(-10, .5f, 0));
            back.StartCoroutine(Rejoin());
            IEnumerator Rejoin() {
                yield return null;
                back.hover.enabled = false;
                back.hover.enabled = true;
            }
            // After the step that includes the disable/enable, there is exactly one runner, and it
            // is removed again with the tank.
            PlayerLoop.Step();
            Assert.Equal(1, runners());
            Object.Destroy(back.gameObject);
            Assert.Equal(0, runners());
        }
    }
}
