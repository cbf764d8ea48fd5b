// Stand-in for MonoMod.RuntimeDetour (MonoMod): On-hooks (Hook) and IL hooks (ILHook).
// A Hook takes effect through Hook.Chain, which the stand-in methods that are hooked call with their own
// work as orig. An ILHook runs its manipulator over the target's IL read with Mono.Cecil from the
// target's assembly file and keeps the result; the changed IL is not run.
// Host side: Hook.applied and ILHook.applied list what is applied (oldest first), each with its target;
// an ILHook has its changed instructions and the delegates that EmitDelegate put in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;
using MonoMod.Cil;

namespace MonoMod.RuntimeDetour {
    public interface IDetour {
        bool IsApplied { get; }
        void Apply();
        void Undo();
    }

    public class Hook : IDetour {
        public static readonly List<Hook> applied = new List<Hook>();
        public readonly MethodBase target;
        public readonly Delegate hook;
        Func<Delegate, Delegate> wrap;

        public Hook(MethodBase from, Delegate to) : this(from, to, true) { }
        public Hook(MethodBase from, Delegate to, bool applyByDefault) {
            target = from;
            hook = to;
            if(applyByDefault) Apply();
        }

        public bool IsApplied => applied.Contains(this);
        public void Apply() { if(!IsApplied) applied.Add(this); }
        public void Undo() => applied.Remove(this);

        internal static TDelegate Chain<TDelegate>(MethodBase target, TDelegate orig) where TDelegate : Delegate {
            foreach(var h in applied.ToArray()) {
                if(h.target.MetadataToken == target.MetadataToken && h.target.Module == target.Module) orig = (TDelegate)h.Wrap(typeof(TDelegate))(orig);
            }
            return orig;
        }

        // (orig) => (args...) => hook(orig, args...), built once: the target always passes the same delegate type.
        Func<Delegate, Delegate> Wrap(Type type) {
            if(wrap != null) return wrap;
            var o = Expression.Parameter(typeof(Delegate));
            var args = type.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            var call = Expression.Invoke(Expression.Constant(hook), args.Prepend<Expression>(Expression.Convert(o, type)));
            return wrap = Expression.Lambda<Func<Delegate, Delegate>>(Expression.Lambda(type, call, args), o).Compile();
        }
    }

    public class ILHook : IDetour {
        public static readonly List<ILHook> applied = new List<ILHook>();
        public readonly MethodBase target;
        readonly ILContext.Manipulator manipulator;
        public ILContext context { get; private set; }
        public Mono.Collections.Generic.Collection<Instruction> instructions => context.Body.Instructions;
        public List<Delegate> delegates => context.delegates;

        public ILHook(MethodBase from, ILContext.Manipulator manipulator) {
            target = from;
            this.manipulator = manipulator;
            Apply();
        }

        public bool IsApplied => applied.Contains(this);

        public void Apply() {
            if(IsApplied) return;
            var module = ModuleDefinition.ReadModule(new MemoryStream(File.ReadAllBytes(target.Module.Assembly.Location)));
            var il = new ILContext((MethodDefinition)module.LookupToken(target.MetadataToken));
            manipulator(il);
            int offset = 0;
            foreach(var i in il.Body.Instructions) {
                i.Offset = offset;
                offset += i.GetSize();
            }
            context = il;
            applied.Add(this);
        }

        public void Undo() => applied.Remove(this);
    }
}
