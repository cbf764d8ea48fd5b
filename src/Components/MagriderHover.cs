/*
 * Makes a Rigidbody hover over ground using a set of local node offsets, with the casting done in
 * batches by MagriderHoverSystem, which this component joins while enabled. FillHoverData appends
 * this body's nodes to a shared NativeList and describes its pose and parameters in a HoverData.
 * HoverComplete takes back the summed impulse, contact count and hits, and applies averaged force,
 * torque and an extra stick force. FixedUpdate scales gravity by gravMult.
 */
using RoR2;
using System;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Magrider.Components
{
    [RequireComponent(typeof(Rigidbody))]
    public class MagriderHover : MonoBehaviour
    {
        public HoverParams hoverParams;
        public LayerMask hoverLayerMask;
        public float hoverLean;

        /// <summary>
        /// True when at least one hover node made contact in the last HoverComplete.
        /// </summary>
        internal bool isGrounded => groundedPortion > 0;

        public float gravMult;
        public float stickStrength;

        public HoverNodesReference nodesReference;

        internal bool blockHover;
        internal bool blockSticky;

        internal float groundedPortion;

        private Vector2[] hoverNodes => nodesReference.hoverNodes;

        new private Rigidbody rigidbody;

        private int colliderID;
        private void Awake()
        {
            rigidbody = GetComponent<Rigidbody>();
            colliderID = GetComponent<Collider>().GetInstanceID();
        }
        private void OnEnable()
        {
            MagriderHoverSystem.AssignMotor(this);
        }

        private void OnDisable()
        {
            MagriderHoverSystem.UnassignMotor(this);
        }
        
        private void FixedUpdate()
        {
            if (rigidbody.useGravity)
            {
                // Unity already applies 1 g, so this adds the rest. gravMult 2 adds one more g for
                // 2 g in total.
                rigidbody.AddForce((gravMult - 1) * Physics.gravity, ForceMode.Acceleration);
            }
        }

        private void OnDrawGizmosSelected()
        {
            if (!nodesReference)
            {
                return;
            }

            transform.GetPositionAndRotation(out var position, out var rotation);

            Gizmos.color = Color.yellow;
            for (int i = 0, n = hoverNodes.Length; i < n; i++)
            {
                // Each node's x and y are offsets on the body's local x and z axes.
                Gizmos.DrawSphere(position + rotation * new Vector3(hoverNodes[i].x, 0, hoverNodes[i].y), .05f);
            }
        }

        internal void FillHoverData(out HoverData data, NativeList<Vector2> nodes)
        {
            if (blockHover)
            {
                data = default;
                // A blocked body still records the current list end as its offset, with zero
                // length, so the node slices of other bodies stay aligned.
                data.offset = nodes.Length;
                return;
            }
            transform.GetPositionAndRotation(out var position, out var rotation);
            var up = rotation * Vector3.up;

            data.length = hoverNodes.Length;
            data.offset = nodes.Length;
            nodes.Resize(data.offset + data.length);
            nodes.AsArray().Slice(data.offset, data.length).CopyFrom(hoverNodes);


            data.position = position;
            data.direction = -up;

            data.rotation = rotation;

            // Maximum cast length. For example, equilibrium 1 with a height multiplier of 2 casts
            // up to 2 units.
            data.distance = hoverParams.hHeightMult * hoverParams.hEquilibrium;
            data.layerMask = (int)hoverLayerMask;
            // Blends body up toward world up. With lean 1 and body up (1,0,0) the result is
            // (0.5,0.5,0).
            data.hoverDirection = (up + new Vector3(0, hoverLean, 0)) / (1 + hoverLean);

            data.com = rigidbody.worldCenterOfMass;
            data.velocity = new(rigidbody);
            data.colliderID = colliderID;

            data.hoverParams = hoverParams;

            // Hover strength is scaled with gravity so the equilibrium height holds under
            // gravMult.
            data.hoverParams.hStrength *= gravMult;
        }

        internal void HoverComplete(Velocity impulse, int contacts, NativeSlice<RaycastHit> hits)
        {
            if (blockHover)
            {
                return;
            }

            Vector3 stick;
            if (hits[0].distance > hoverParams.hEquilibrium && !blockSticky)
            {
                // Pulls the body down along its up axis when above equilibrium. The factor (1 -
                // dot) is 0 when upright and 2 when upside down.
                stick = -stickStrength * 3 * hoverParams.hEquilibrium * (hoverParams.hHeightMult - 1) * (hits[0].distance - hoverParams.hEquilibrium) * (1 - Vector3.Dot(transform.up, Vector3.up)) * transform.up;
            }
            else
            {
                stick = Vector3.zero;
            }

            // For example, 3 of 4 nodes touching gives 0.75, which ModifyJumpParams uses.
            groundedPortion = contacts / (float)hoverNodes.Length;
            // The summed impulse is averaged per node. Torque is multiplied by mass, so both act
            // like accelerations.
            float impulseStrength = 1f / hoverNodes.Length;
            rigidbody.AddForce(impulseStrength * impulse.linear + stick, ForceMode.Acceleration);
            rigidbody.AddTorque(rigidbody.mass * impulseStrength * impulse.angular, ForceMode.Force);
        }
    }

    [PreferBinarySerialization]
    [CreateAssetMenu(menuName = "Lanrania/Magrider/HoverNodesReference")]
    public class HoverNodesReference : ScriptableObject
    {
        /// <summary>
        /// Node offsets on the body's local horizontal plane, shared between bodies as an asset.
        /// </summary>
        public Vector2[] hoverNodes = Array.Empty<Vector2>();
    }
}
