// Stand-in for MonoMod.Cil (MonoMod): the IL context and cursor an IL hook manipulates, on the target's
// real instructions read with Mono.Cecil, the instruction matchers and Is(Type).
// EmitDelegate keeps the delegate in ILContext.delegates and emits `ldc.i4 <index>` and a call to
// MonoMod.Cil.DelegateInvoker::Invoke(<the delegate's parameters>, int32) (a reference only: changed IL
// is not run), so the instruction list shows where each delegate went.
using System;
using System.Collections.Generic;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace MonoMod.Cil {
    public enum MoveType { Before, After, AfterLabel }

    public class ILLabel {
        public Instruction Target;
        internal ILLabel(Instruction target) { Target = target; }
    }

    public class ILContext {
        public delegate void Manipulator(ILContext il);

        public MethodDefinition Method { get; }
        public Mono.Cecil.Cil.MethodBody Body => Method.Body;
        public readonly List<Delegate> delegates = new List<Delegate>();
        internal readonly List<ILLabel> labels = new List<ILLabel>();

        internal ILContext(MethodDefinition method) { Method = method; }
    }

    public class ILCursor {
        public ILContext Context { get; }
        int index;
        bool afterLabel;

        public ILCursor(ILContext context) { Context = context; }

        Mono.Collections.Generic.Collection<Instruction> instrs => Context.Body.Instructions;

        public int Index {
            get => index;
            set { index = value; afterLabel = false; }
        }

        public bool TryGotoNext(params Func<Instruction, bool>[] predicates) => TryGotoNext(MoveType.Before, predicates);
        public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates) {
            for(int i = index; i + predicates.Length <= instrs.Count; i++) {
                if(MatchAt(i, predicates)) return MoveTo(i, moveType, predicates.Length);
            }
            return false;
        }

        public bool TryGotoPrev(params Func<Instruction, bool>[] predicates) => TryGotoPrev(MoveType.Before, predicates);
        public bool TryGotoPrev(MoveType moveType, params Func<Instruction, bool>[] predicates) {
            for(int i = Math.Min(index - 1, instrs.Count - predicates.Length); i >= 0; i--) {
                if(MatchAt(i, predicates)) return MoveTo(i, moveType, predicates.Length);
            }
            return false;
        }

        bool MatchAt(int i, Func<Instruction, bool>[] predicates) {
            for(int k = 0; k < predicates.Length; k++) {
                if(!predicates[k](instrs[i + k])) return false;
            }
            return true;
        }

        bool MoveTo(int i, MoveType moveType, int length) {
            Index = moveType == MoveType.After ? i + length : i;
            afterLabel = moveType == MoveType.AfterLabel;
            return true;
        }

        public ILLabel MarkLabel() {
            var label = new ILLabel(index < instrs.Count ? instrs[index] : null);
            Context.labels.Add(label);
            return label;
        }

        public void Emit(OpCode opcode) => Insert(Instruction.Create(opcode));
        /// <summary>
        /// The branch takes label.Target as it is now; in MonoMod the branch keeps the ILLabel
        /// itself, so it follows the label if that label moves later.
        /// </summary>
        public void Emit(OpCode opcode, ILLabel label) => Insert(Instruction.Create(opcode, label.Target));

        public void EmitDelegate<T>(T action) where T : Delegate {
            var module = Context.Method.Module;
            var invoke = typeof(T).GetMethod("Invoke");
            var call = new MethodReference("Invoke", module.ImportReference(invoke.ReturnType),
                new TypeReference("MonoMod.Cil", "DelegateInvoker", module, module));
            foreach(var p in invoke.GetParameters()) call.Parameters.Add(new ParameterDefinition(module.ImportReference(p.ParameterType)));
            call.Parameters.Add(new ParameterDefinition(module.TypeSystem.Int32));
            Insert(Instruction.Create(OpCodes.Ldc_I4, Context.delegates.Count));
            Insert(Instruction.Create(OpCodes.Call, call));
            Context.delegates.Add(action);
        }

        void Insert(Instruction instr) {
            instrs.Insert(index, instr);
            if(afterLabel && index + 1 < instrs.Count) Retarget(instrs[index + 1], instr);
            Index = index + 1;
        }

        void Retarget(Instruction from, Instruction to) {
            foreach(var i in instrs) {
                if(i.Operand == from) i.Operand = to;
                else if(i.Operand is Instruction[] targets) {
                    for(int k = 0; k < targets.Length; k++) if(targets[k] == from) targets[k] = to;
                }
            }
            foreach(var l in Context.labels) if(l.Target == from) l.Target = to;
        }
    }

    public static class ILPatternMatching {
        public static bool Is(this TypeReference type, Type t) => type.FullName == t.FullName?.Replace('+', '/');

        static bool IsMethod(Instruction i, Type type, string name) =>
            i.Operand is MethodReference m && m.Name == name && m.DeclaringType.Is(type);

        public static bool MatchLdfld<T>(this Instruction i, string name) =>
            i.OpCode.Code == Code.Ldfld && i.Operand is FieldReference f && f.Name == name && f.DeclaringType.Is(typeof(T));

        public static bool MatchCall(this Instruction i, Type type, string name) =>
            i.OpCode.Code == Code.Call && IsMethod(i, type, name);

        public static bool MatchCallOrCallvirt(this Instruction i, Type type, string name) =>
            (i.OpCode.Code == Code.Call || i.OpCode.Code == Code.Callvirt) && IsMethod(i, type, name);

        public static bool MatchLdloc(this Instruction i, int index) => i.OpCode.Code switch {
            Code.Ldloc_0 => index == 0,
            Code.Ldloc_1 => index == 1,
            Code.Ldloc_2 => index == 2,
            Code.Ldloc_3 => index == 3,
            Code.Ldloc_S or Code.Ldloc => ((VariableDefinition)i.Operand).Index == index,
            _ => false
        };

        public static bool MatchBrfalse(this Instruction i, out ILLabel label) {
            // The label is new and not in Context.labels, so an AfterLabel insert leaves it on the
            // old instruction; MonoMod hands back the branch's own ILLabel.
            label = i.OpCode.Code == Code.Brfalse || i.OpCode.Code == Code.Brfalse_S ? new ILLabel((Instruction)i.Operand) : null;
            return label != null;
        }
    }
}
