// Stand-in for the game's HG physics helpers (HG): box overlap queries with pooled result arrays.
using System;
using System.Linq;
using UnityEngine;

namespace HG {
    public static class HGPhysics {
        /// <summary>The colliders whose boxes overlap the (world-aligned) box of these half extents.</summary>
        public static int OverlapBox(out Collider[] results, Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction) {
            results = Physics.Colliders(layerMask, queryTriggerInteraction).Where(c => {
                c.GetBox(out var min, out var max);
                return Enumerable.Range(0, 3).All(i => min[i] <= center[i] + halfExtents[i] && max[i] >= center[i] - halfExtents[i]);
            }).ToArray();
            return results.Length;
        }

        public static void ReturnResults(Collider[] results) => Array.Clear(results, 0, results.Length);
    }
}
