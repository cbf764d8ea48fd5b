using MonoMod.Cil;
using System.Runtime.CompilerServices;

namespace Lanrania {
    public static partial class log {
        /// <summary>An IL hook's failure, naming the hook (the caller) and the method it patched.</summary>
        public static void LogErrorCaller(ILCursor c, string message, [CallerMemberName] string caller = "") {
            error($"{caller}: {message} (in {c.Context.Method.FullName})");
        }
    }
}
