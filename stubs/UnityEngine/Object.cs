// Stand-in for Unity's Object (UnityEngine): instance ids, names, the bool conversion and ==
// that treat a destroyed object as null, Instantiate (copying a whole object with its components
// and children) and Destroy, which during a frame takes effect at the frame's end, as Unity's does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        static int nextInstanceID;
        readonly int instanceID = ++nextInstanceID;
        internal bool destroyed;

        public string name { get; set; }

        public int GetInstanceID() => instanceID;

        public static implicit operator bool(Object o) => !IsNull(o);
        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o) || o is null && destroyed;
        public override int GetHashCode() => instanceID;
        public override string ToString() => $"{name} ({GetType().Name})";

        static readonly List<Object> doomed = new List<Object>();

        public static void Destroy(Object obj) {
            if(IsNull(obj)) return;
            // Outside PlayerLoop.Step the object goes at once, whereas Unity's Destroy always
            // waits until after the current Update loop.
            if(PlayerLoop.inFrame) doomed.Add(obj);
            else if(obj is GameObject go) go.DestroyNow();
            else if(obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }

        internal static void DestroyDoomed() {
            foreach(var obj in doomed.ToArray()) Destroy(obj);
            doomed.Clear();
        }

        /// <summary>
        /// Does nothing here; in Unity it keeps the object alive when a new scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { }

        public static T Instantiate<T>(T original) where T : Object {
            if(original is GameObject go) return (T)(Object)go.Copy(null);
            if(original is Component c) return (T)(Object)c.gameObject.Copy(null).GetComponent(c.GetType());
            var copy = (T)original.MemberwiseClone();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object {
            if(original is GameObject go) return (T)(Object)go.Copy(parent);
            // A component or other object given here gets no parent, unlike Unity, which puts the
            // cloned GameObject under the parent.
            return Instantiate(original);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            var copy = Instantiate(original);
            // Only a GameObject copy is placed here; Unity also moves the new GameObject when the
            // original is a component.
            if(copy is GameObject go) go.transform.SetPositionAndRotation(position, rotation);
            return copy;
        }

        internal Object ShallowCopy() {
            var copy = (Object)MemberwiseClone();
            copy.SetInstanceID();
            return copy;
        }

        // MemberwiseClone keeps the original's readonly id, so the copy gets its own through reflection.
        static readonly FieldInfo idField = typeof(Object).GetField(nameof(instanceID), BindingFlags.NonPublic | BindingFlags.Instance);
        void SetInstanceID() => idField.SetValue(this, ++nextInstanceID);

        /// <summary>
        /// Points every field of this copy that held an object of the copied hierarchy at that
        /// object's copy, as Unity's Instantiate does.
        /// </summary>
        internal void RemapReferences(Dictionary<Object, Object> map) {
            for(var type = GetType(); type != null && type != typeof(Object); type = type.BaseType) {
                foreach(var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    var value = field.GetValue(this);
                    if(value is Object o && !(o is null) && map.TryGetValue(o, out var copy)) {
                        field.SetValue(this, copy);
                    }
                    else if(value is System.Collections.IList list && !(value is Array) && field.FieldType.IsGenericType) {
                        var listType = field.FieldType;
                        var newList = (System.Collections.IList)Activator.CreateInstance(listType);
                        foreach(var item in list) newList.Add(item is Object io && map.TryGetValue(io, out var ic) ? ic : item);
                        field.SetValue(this, newList);
                    }
                    else if(value is Object[] array) {
                        var newArray = (Object[])array.Clone();
                        for(int i = 0; i < newArray.Length; i++) {
                            if(!(newArray[i] is null) && map.TryGetValue(newArray[i], out var ac)) newArray[i] = ac;
                        }
                        field.SetValue(this, newArray);
                    }
                }
            }
        }
    }
}
