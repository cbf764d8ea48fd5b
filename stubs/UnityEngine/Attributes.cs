// Stand-in for Unity's serialization and editor attributes (UnityEngine).
using System;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PreferBinarySerialization : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute {
        public string menuName { get; set; }
    }

    /// <summary>Read by GameObject.AddComponent, which adds the named types first.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute {
        internal readonly Type[] types;
        public RequireComponent(Type type) => types = new[] { type };
        public RequireComponent(Type type, Type type2) => types = new[] { type, type2 };
        public RequireComponent(Type type, Type type2, Type type3) => types = new[] { type, type2, type3 };
    }
}
