// Stand-in for Unity's job system (Unity.Jobs): a scheduled job runs at once, in order, on the calling
// thread, so a JobHandle has nothing left to wait for.
namespace Unity.Jobs {
    public interface IJobFor {
        void Execute(int index);
    }

    public struct JobHandle {
        public void Complete() { }
    }

    public static class IJobForExtensions {
        public static JobHandle ScheduleParallel<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependency) where T : struct, IJobFor {
            for(int i = 0; i < arrayLength; i++) jobData.Execute(i);
            return default;
        }

        public static JobHandle Schedule<T>(this T jobData, int arrayLength, JobHandle dependency) where T : struct, IJobFor {
            for(int i = 0; i < arrayLength; i++) jobData.Execute(i);
            return default;
        }
    }
}
