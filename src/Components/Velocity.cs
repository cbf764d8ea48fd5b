/*
 * Holds a body's linear and angular velocity as Unity.Mathematics float3 values, built either from
 * given values or from a Rigidbody. ToString prints each to one decimal.
 */
using Magrider.SkillStates;
using RoR2;
using RoR2.WwiseUtils;
using UnityEngine;
using UnityEngine.Networking;

namespace Magrider.Components
{

    internal struct Velocity
    {
        internal Unity.Mathematics.float3 linear;
        internal Unity.Mathematics.float3 angular;

        internal Velocity(Unity.Mathematics.float3 linear, Unity.Mathematics.float3 angular) {
            this.linear = linear;
            this.angular = angular;
        }

        internal Velocity(Rigidbody rigidbody) {
            linear = rigidbody.velocity;
            angular = rigidbody.angularVelocity;
        }

        public override readonly string ToString() => $"l: {linear:0.0}, a: {angular:0.0}";
    }
} 
