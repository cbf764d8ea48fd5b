/*
 * Each physics step gathers every hover vehicle's HoverData and hover nodes into temporary native
 * buffers, then runs a chain of jobs. One job builds a raycast per node, Unity runs those raycasts
 * as a batch, and another job turns each hit into a force with torque. Two further jobs, scheduled
 * once per vehicle, fill the per-vehicle force sums and contact counts. Each vehicle owns one run
 * of rays, marked by its HoverData offset and length, and VehicleOf maps a ray index back to that
 * vehicle. After the chain completes, each vehicle gets its sum, its count and its run of hits,
 * and every buffer is disposed.
 */
using UnityEngine;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Magrider.Components
{
    internal partial class MagriderHoverSystem
    {
        private void FixedUpdate()
        {
            int vehicles = entites.Count;
            var datas = new NativeArray<HoverData>(vehicles, Allocator.TempJob);
            var nodes = new NativeList<Vector2>(Allocator.TempJob);
            for (int j = 0; j < vehicles; j++)
            {
                // The jobs assume each vehicle's data.offset and length mark the run of nodes it
                // appends to the shared list here, with the runs in vehicle order.
                entites[j].FillHoverData(out var data, nodes);
                datas[j] = data;
            }

            int rays = nodes.Length;
            var commands = new NativeArray<RaycastCommand>(rays, Allocator.TempJob);
            var hits = new NativeArray<RaycastHit>(rays, Allocator.TempJob);
            var forces = new NativeArray<Velocity>(rays, Allocator.TempJob);
            var sums = new NativeArray<Velocity>(vehicles, Allocator.TempJob);
            var contacts = new NativeArray<int>(vehicles, Allocator.TempJob);

            // Each job takes the previous handle as its dependency, so they run strictly in order:
            // commands are written before raycasting, hits exist before forces are computed, and
            // forces exist before the per-vehicle sums.
            var handle = new SetupRaycastJob { datas = datas, hoverNodes = nodes.AsArray(), commands = commands }
                .ScheduleParallel(rays, batchCommands, default);
            handle = RaycastCommand.ScheduleBatch(commands, hits, batchRay, handle);
            handle = new CalcForcesJob { datas = datas, commands = commands, hits = hits, forces = forces }
                .ScheduleParallel(rays, batchForces, handle);
            handle = new SumForcesJob { datas = datas, forces = forces, sum = sums }.Schedule(vehicles, handle);
            handle = new SumContactsJob { datas = datas, hits = hits, sum = contacts }.Schedule(vehicles, handle);
            // Complete blocks the main thread until the whole chain has finished, so the arrays
            // can be read below.
            handle.Complete();

            for (int j = 0; j < vehicles; j++)
            {
                // The slice is a view into hits, valid only until hits is disposed below.
                entites[j].HoverComplete(sums[j], contacts[j], hits.Slice(datas[j].offset, datas[j].length));
            }

            datas.Dispose();
            nodes.Dispose();
            commands.Dispose();
            hits.Dispose();
            forces.Dispose();
            sums.Dispose();
            contacts.Dispose();
        }

        /// <summary>
        /// The vehicle whose slice holds ray i; empty slices are passed over.
        /// </summary>
        static int VehicleOf(in NativeArray<HoverData> datas, int i)
        {
            // This is a linear scan from vehicle 0: ray i belongs to the first vehicle whose
            // offset + length exceeds i, and i must be below the total ray count. Example with
            // lengths 3, 0, 2 and offsets 0, 3, 3: ray 3 passes vehicle 0 (3 >= 0+3) and vehicle 1
            // (3 >= 3+0), then stops at vehicle 2.
            int j = 0;
            while (i >= datas[j].offset + datas[j].length)
            {
                j++;
            }
            return j;
        }

        partial struct SetupRaycastJob
        {
            public void Execute(int i)
            {
                HoverData data = datas[VehicleOf(datas, i)];
                Vector2 node = hoverNodes[i];
                // The node (x, y) is a point in the vehicle's local x-z plane. It is rotated by
                // the vehicle's rotation and added to its position to give the ray origin. All
                // rays of one vehicle share its direction, distance and layer mask.
                float3 from = data.position + math.rotate(data.rotation, new float3(node.x, 0, node.y));
                commands[i] = new RaycastCommand(from, data.direction, data.distance, data.layerMask);
            }
        }

        partial struct CalcForcesJob
        {
            public void Execute(int i)
            {
                HoverData data = datas[VehicleOf(datas, i)];
                RaycastHit hit = hits[i];
                // No hit (instance ID 0), or a hit on the vehicle's own collider, gives zero
                // force, so a vehicle never hovers on itself.
                if (hit.colliderInstanceID == 0 || hit.colliderInstanceID == data.colliderID)
                {
                    forces[i] = default;
                    return;
                }

                HoverParams p = data.hoverParams;
                // The arm runs from the centre of mass to the ray origin. u is that point's
                // velocity along hoverDirection: linear velocity plus angular × arm.
                float3 arm = (float3)commands[i].from - data.com;
                float u = math.dot(data.velocity.linear + math.cross(data.velocity.angular, arm), data.hoverDirection);
                // Damping is linear plus quadratic in u and keeps the sign of u. With d_a 2 and
                // d_b 1, u = -3 gives 2·-3 + 1·-3·3 = -15. When the point moves with positive u,
                // damping is scaled by dUpMult.
                float damping = p.d_a * u + p.d_b * u * math.abs(u);
                if (u > 0)
                {
                    damping *= p.dUpMult;
                }

                // HoverForce at the hit distance is capped at hMaxValue and then scaled by
                // hStrength. Damping is subtracted, and the result points along hoverDirection.
                // The torque is arm × force, scaled by torqueMult.
                float3 linear = (p.hStrength * math.min(HoverForce(p, hit.distance), p.hMaxValue) - damping) * data.hoverDirection;
                forces[i] = new Velocity(linear, p.torqueMult * math.cross(arm, linear));
            }
        }
    }
}
