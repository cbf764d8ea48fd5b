/*
 * Runs hover physics for every registered motor through one shared MonoBehaviour and a chain of
 * Burst jobs over flat native arrays. Each motor's rays occupy a contiguous slice of the per-ray
 * command, hit and force arrays, found by the offset and length in its HoverData. The summing jobs
 * fold each slice back into one Velocity and one contact count per motor, with index j being the
 * motor's position in the HoverData array. The runner object appears with the first assigned motor
 * and is destroyed with the last.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Collections;
using Unity.Jobs;
using Unity.Burst;
using Unity.Mathematics;
using float3 = Unity.Mathematics.float3;

namespace Magrider.Components
{
    struct HoverData
    {
        // info provided per command
        public int length;
        /// <summary>
        /// Start index and ray count of this motor's slice in the per-ray arrays; the summing jobs
        /// read indices offset through offset + length - 1.
        /// </summary>
        public int offset;
        public float3 position;
        public float3 direction;
        public quaternion rotation;
        public float distance;
        public int layerMask;
        // config
        public float3 hoverDirection;
        public float3 com;
        public Velocity velocity;
        public int colliderID;
        public HoverParams hoverParams;
    }

    [System.Serializable]
    public struct HoverParams
    {
        public float hEquilibrium;
        public float hHeightMult;
        /// <summary>
        /// Integer exponent applied by HoverForce; zero or a negative value makes that factor 1.
        /// </summary>
        public int hPower;

        public float hMaxValue;
        public float hStrength;

        public float d_a;
        public float d_b;
        public float dUpMult;

        public float torqueMult;
    }

    internal partial class MagriderHoverSystem : MonoBehaviour
    {
        /// <summary>
        /// Single shared runner, created on the first AssignMotor and destroyed when the last motor
        /// unassigns, which clears this field; a runner's OnDisable clears it only while it holds it.
        /// </summary>
        private static MagriderHoverSystem instance;
        /// <summary>
        /// Add does not check for duplicates, so a motor assigned twice stays listed until it is
        /// unassigned twice.
        /// </summary>
        private readonly List<MagriderHover> entites = new List<MagriderHover>();

        const int batchCommands = 32;
        const int batchRay = 8;
        const int batchForces = 32;

        internal static void AssignMotor(MagriderHover motor)
        {
            EnsureInstance();
            instance.entites.Add(motor);
        }

        internal static void UnassignMotor(MagriderHover motor)
        {
            if (!instance) return;
            instance.entites.Remove(motor);
            if (instance.entites.Count == 0)
            {
                // Destroy only takes effect at the end of the frame, so the field is cleared here
                // at once and a later AssignMotor builds a fresh runner instead of reusing the
                // dying one.
                Destroy(instance.gameObject);
                instance = null;
            }
        }

        private void OnEnable() => instance = this;
        private void OnDisable() { if (instance == this) instance = null; }

        private static void EnsureInstance()
        {
            if (instance) return;
            // AddComponent runs OnEnable immediately, which already stores the new component; this
            // assignment repeats it.
            instance = new GameObject("MagriderHoverSystem").AddComponent<MagriderHoverSystem>();
        }

        [BurstCompile]
        partial struct SetupRaycastJob : IJobFor
        {
            [ReadOnly] public NativeArray<HoverData> datas;
            [ReadOnly] public NativeArray<Vector2> hoverNodes;
            public NativeArray<RaycastCommand> commands;

        }
        [BurstCompile]
        partial struct CalcForcesJob : IJobFor
        {
            [ReadOnly] public NativeArray<HoverData> datas;
            [ReadOnly] public NativeArray<RaycastCommand> commands;
            [ReadOnly] public NativeArray<RaycastHit> hits;

            public NativeArray<Velocity> forces;

            /// <summary>
            /// Returns hEquilibrium / h raised to hPower by repeated multiplication, e.g.
            /// hEquilibrium 2, h 1, hPower 3 gives 8; below the equilibrium height the value climbs
            /// fast, above it it falls toward 0.
            /// </summary>
            static float HoverForce(in HoverParams p, float h)
            {
                float ret = 1f;
                float r = p.hEquilibrium / h;
                for (int i = 0; i < p.hPower; i++)
                {
                    ret *= r;
                }

                return ret;
            }
        }
        [BurstCompile]
        struct SumForcesJob : IJobFor
        {
            [ReadOnly] public NativeArray<HoverData> datas;
            [ReadOnly] public NativeArray<Velocity> forces;

            public NativeArray<Velocity> sum;

            /// <summary>
            /// A motor with length 0 gets a zero Velocity.
            /// </summary>
            public void Execute(int j)
            {
                int length = datas[j].length;
                int offset = datas[j].offset;

                float3 linear = default, angular = default;
                for (int i = 0; i < length; i++)
                {
                    linear += forces[offset + i].linear;
                    angular += forces[offset + i].angular;
                }

                sum[j] = new Velocity(linear, angular);
            }
        }
        [BurstCompile]
        struct SumContactsJob : IJobFor
        {
            [ReadOnly] public NativeArray<HoverData> datas;
            [ReadOnly] public NativeArray<RaycastHit> hits;

            public NativeArray<int> sum;

            public void Execute(int j)
            {
                int length = datas[j].length;
                int offset = datas[j].offset;

                int t = 0;
                for (int i = 0; i < length; i++)
                {
                    // A ray that struck nothing reports collider instance ID 0, so t counts only
                    // rays that hit a collider.
                    if (hits[offset + i].colliderInstanceID != 0)
                        t++;
                }

                sum[j] = t;
            }
        }

    }
}
