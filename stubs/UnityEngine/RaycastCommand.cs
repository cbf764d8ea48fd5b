// Stand-in for Unity's batched raycasts (UnityEngine.RaycastCommand): each command is run through
// Physics.Raycast when the batch is scheduled.
using Unity.Collections;
using Unity.Jobs;

namespace UnityEngine {
    public struct RaycastCommand {
        public RaycastCommand(Vector3 from, Vector3 direction, float distance, int layerMask) {
            this.from = from;
            this.direction = direction;
            this.distance = distance;
            this.layerMask = layerMask;
        }

        public Vector3 from { get; }
        public Vector3 direction { get; }
        public float distance { get; }
        public int layerMask { get; }

        /// <summary>Writes the nearest hit of each command, or a default hit (colliderInstanceID 0) for a miss.</summary>
        public static JobHandle ScheduleBatch(NativeArray<RaycastCommand> commands, NativeArray<RaycastHit> results, int minCommandsPerJob, JobHandle dependsOn) {
            for(int i = 0; i < commands.Length; i++) {
                var c = commands[i];
                results[i] = Physics.Raycast(c.from, c.direction, out var hit, c.distance, c.layerMask) ? hit : default;
            }
            return default;
        }
    }
}
