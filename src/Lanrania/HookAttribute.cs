using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Lanrania {
    /// <summary>
    /// [Hook] marks a class of hooks; [Hook(type, method)] marks a static method of it as a hook on that
    /// method: an IL hook when its first parameter is an ILContext, else an On-hook taking orig first.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class HookAttribute : Attribute {
        const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        readonly Type type;
        readonly string method;

        public HookAttribute() { }
        public HookAttribute(Type type, string method) {
            this.type = type;
            this.method = method;
        }

        public static void ScanAndApply(Type type) {
            foreach(var hooks in type.Assembly.GetTypes().Where(t => t.IsDefined(typeof(HookAttribute), false))) {
                foreach(var hook in hooks.GetMethods(all | BindingFlags.DeclaredOnly)) {
                    foreach(var attr in hook.GetCustomAttributes<HookAttribute>()) {
                        try {
                            var parameters = hook.GetParameters().Select(p => p.ParameterType).ToArray();
                            var target = FindTarget(attr.type, attr.method);
                            if(parameters[0] == typeof(ILContext)) {
                                new ILHook(target, (ILContext.Manipulator)hook.CreateDelegate(typeof(ILContext.Manipulator)));
                            }
                            else {
                                new Hook(target, hook.CreateDelegate(Expression.GetDelegateType(parameters.Append(hook.ReturnType).ToArray())));
                            }
                        }
                        catch(Exception e) {
                            log.error($"Hook {hooks.Name}.{hook.Name} on {attr.type.Name}.{attr.method} failed: {e.Message}");
                        }
                    }
                }
            }
        }

        internal static MethodBase FindTarget(Type type, string name) {
            return type.GetMethod(name, all) ?? throw new MissingMethodException(type.FullName, name);
        }
    }

    public static class HookManager {
        /// <summary>An On-hook on type's method, not applied: the caller applies and undoes it.</summary>
        public static IDetour ManualDetour(Type type, string method, Delegate hook) =>
            new Hook(HookAttribute.FindTarget(type, method), hook, false);
    }
}
