// Stand-in for Unity's GameObject (UnityEngine): components, activation, layers, messages and the
// list of live objects that the engine loop and the physics queries go through.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public sealed class GameObject : Object {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        bool active = true;

        public int layer { get; set; }
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components) {
            this.name = name;
            transform = new Transform();
            AttachComponent(transform);
            all.Add(this);
            foreach(var type in components) AddComponent(type);
        }

        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) {
            if(active == value) return;
            var before = ActiveBehaviours();
            active = value;
            var after = ActiveBehaviours();
            foreach(var b in before.Except(after)) b.Invoke("OnDisable");
            foreach(var b in after.Except(before)) {
                if(!b.awoken) b.Awaken();
                b.Invoke("OnEnable");
            }
        }

        List<Behaviour> ActiveBehaviours() => GetComponentsInChildren<Behaviour>(true).Where(b => b.isActiveAndEnabled).ToList();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type) {
            foreach(RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true)) {
                foreach(var required in require.types) {
                    if(required != null && !GetComponent(required)) AddComponent(required);
                }
            }
            if(typeof(Transform).IsAssignableFrom(type)) {
                // A RectTransform takes the place of the plain Transform, keeping its pose and family.
                var replacement = (Transform)Activator.CreateInstance(type, true);
                replacement.TakeOver(transform);
                components[components.IndexOf(transform)] = replacement;
                replacement.gameObject = this;
                transform = replacement;
                return replacement;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            AttachComponent(component);
            if(component is Behaviour behaviour && activeInHierarchy) {
                behaviour.Awaken();
                if(behaviour.enabled) behaviour.Invoke("OnEnable");
            }
            return component;
        }

        void AttachComponent(Component component) {
            component.gameObject = this;
            component.name = name;
            components.Add(component);
        }

        internal void RemoveComponent(Component component) {
            if(component is Behaviour b && b.isActiveAndEnabled) b.Invoke("OnDisable");
            if(component is Behaviour awoken && awoken.awoken) awoken.Invoke("OnDestroy");
            components.Remove(component);
            component.destroyed = true;
        }

        internal void DestroyNow() {
            if(destroyed) return;
            foreach(var child in transform.children.ToList()) child.gameObject.DestroyNow();
            foreach(var b in components.OfType<Behaviour>().ToList()) {
                if(b.isActiveAndEnabled) b.Invoke("OnDisable");
            }
            foreach(var b in components.OfType<Behaviour>().ToList()) {
                if(b.awoken) b.Invoke("OnDestroy");
            }
            foreach(var c in components) c.destroyed = true;
            destroyed = true;
            all.Remove(this);
            if(transform.parent) transform.parent.children.Remove(transform);
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public bool TryGetComponent<T>(out T component) {
            component = GetComponent<T>();
            return component != null;
        }
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInParent<T>() {
            for(var t = transform; t; t = t.parent) {
                var c = t.gameObject.GetComponent<T>();
                if(c != null) return c;
            }
            return default;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public List<T> GetComponentsInChildren<T>(bool includeInactive) {
            var list = new List<T>();
            if(!includeInactive && !activeInHierarchy) return list;
            list.AddRange(components.OfType<T>());
            foreach(var child in transform.children) list.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return list;
        }

        /// <summary>
        /// Calls the method of that name on every behaviour of this object that has one, whatever its
        /// access, as Unity does.
        /// </summary>
        public void SendMessage(string methodName, object value) {
            foreach(var b in components.OfType<Behaviour>().ToList()) {
                if(b.isActiveAndEnabled) b.Invoke(methodName, value);
            }
        }

        /// <summary>
        /// Copies this object, its components and its children; fields pointing into the copied
        /// hierarchy are pointed at the copies. The copies wake when active.
        /// </summary>
        internal GameObject Copy(Transform parent) {
            var map = new Dictionary<Object, Object>();
            var copy = CopyInto(map, parent, true);
            foreach(var o in map.Values) o.RemapReferences(map);
            if(copy.activeInHierarchy) {
                foreach(var b in copy.GetComponentsInChildren<Behaviour>(false)) {
                    b.Awaken();
                    if(b.enabled) b.Invoke("OnEnable");
                }
            }
            return copy;
        }

        GameObject CopyInto(Dictionary<Object, Object> map, Transform parent, bool root) {
            var copy = (GameObject)ShallowCopy();
            copy.name = root ? name + "(Clone)" : name;
            map[this] = copy;
            copy.components = new List<Component>();
            foreach(var c in components) {
                var cc = (Component)c.ShallowCopy();
                cc.gameObject = copy;
                if(cc is Behaviour b) b.ResetLifecycle();
                copy.components.Add(cc);
                map[c] = cc;
            }
            copy.transform = (Transform)map[transform];
            copy.transform.children = new List<Transform>();
            copy.transform.parent = parent;
            all.Add(copy);
            foreach(var child in transform.children) child.gameObject.CopyInto(map, copy.transform, false);
            return copy;
        }
    }
}
