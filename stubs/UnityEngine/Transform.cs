// Stand-in for Unity's Transform and RectTransform (UnityEngine): a hierarchy of local poses
// (no scale) with world position and rotation worked out through the parents.
using System.Collections.Generic;

namespace UnityEngine {
    public class Transform : Component {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent {
            get => parentTransform;
            set => SetParent(value);
        }

        public void SetParent(Transform newParent) {
            var worldPosition = position;
            var worldRotation = rotation;
            if(parentTransform) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if(newParent) newParent.children.Add(this);
            position = worldPosition;
            rotation = worldRotation;
        }

        public Transform GetChild(int index) => children[index];

        public Vector3 position {
            get => parentTransform ? parentTransform.position + parentTransform.rotation * localPosition : localPosition;
            set => localPosition = parentTransform ? Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position) : value;
        }

        public Quaternion rotation {
            get => parentTransform ? parentTransform.rotation * localRotation : localRotation;
            set => localRotation = parentTransform ? Quaternion.Inverse(parentTransform.rotation) * value : value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public void GetPositionAndRotation(out Vector3 position, out Quaternion rotation) {
            position = this.position;
            rotation = this.rotation;
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
        public Vector3 InverseTransformVector(Vector3 vector) => Quaternion.Inverse(rotation) * vector;

        /// <summary>
        /// Only direct children are searched, by exact name; Unity's Find also takes a
        /// slash-separated path down the hierarchy.
        /// </summary>
        public Transform Find(string childName) {
            foreach(var child in children) {
                if(child.gameObject.name == childName) return child;
            }
            return null;
        }

        internal void TakeOver(Transform old) {
            parentTransform = old.parentTransform;
            children = old.children;
            localPosition = old.localPosition;
            localRotation = old.localRotation;
            if(parentTransform) parentTransform.children[parentTransform.children.IndexOf(old)] = this;
            foreach(var child in children) child.parentTransform = this;
            old.destroyed = true;
        }
    }

    public class RectTransform : Transform {
        /// <summary>
        /// Both are only stored and move or size nothing, unlike Unity, where they place the rect
        /// against its anchors and parent.
        /// </summary>
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }
    }
}
