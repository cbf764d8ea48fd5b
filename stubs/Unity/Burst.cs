// Stand-in for Unity's Burst compiler runtime (Unity.Burst): the attribute that marks code for Burst,
// and loading of a Burst-compiled native library, done here as a plain native library load.
using System;
using System.Reflection;

namespace Unity.Burst {
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
    public sealed class BurstCompileAttribute : Attribute { }

    public static class BurstRuntime {
        static readonly MethodInfo tryLoad = Type.GetType("System.Runtime.InteropServices.NativeLibrary")
            .GetMethod("TryLoad", new[] { typeof(string), typeof(IntPtr).MakeByRefType() });

        /// <summary>Loads the file as a native library; false when it is not one or cannot be loaded.</summary>
        public static bool LoadAdditionalLibrary(string pathToLibBurstGenerated) =>
            (bool)tryLoad.Invoke(null, new object[] { pathToLibBurstGenerated, IntPtr.Zero });
    }
}
