// Stand-in for the game's console (RoR2): commands are static methods marked [ConCommand] in any
// loaded assembly built against the game; the host's part runs one by its name, as a player typing
// it would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace RoR2 {
    [Flags]
    public enum ConVarFlags { None = 0 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ConCommandAttribute : Attribute {
        public string commandName;
        public ConVarFlags flags;
        public string helpText;
    }

    public struct ConCommandArgs {
        public List<string> userArgs;
        public string commandName;

        public float? TryGetArgFloat(int index) =>
            index < userArgs.Count && float.TryParse(userArgs[index], NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : (float?)null;
    }

    public class BoolConVar {
        public BoolConVar(bool value) => this.value = value;
        public bool value { get; set; }
    }

    public static class Console {
        /// <summary>Runs a command line such as "magrider_flip 2"; false when no command has that name.</summary>
        public static bool SubmitCmd(string commandLine) {
            var words = commandLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var game = typeof(ConCommandAttribute).Assembly.GetName().Name;
            var method = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == game))
                .SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .FirstOrDefault(m => m.GetCustomAttribute<ConCommandAttribute>()?.commandName == words[0]);
            if(method == null) return false;
            method.Invoke(null, new object[] { new ConCommandArgs { commandName = words[0], userArgs = words.Skip(1).ToList() } });
            return true;
        }
    }
}
