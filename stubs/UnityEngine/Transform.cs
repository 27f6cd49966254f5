// Stand-in for UnityEngine's Transform and RectTransform: hierarchy and position through the parent chain (headless).
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        private Vector3 localPos = Vector3.zero;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }

        public int childCount { get { return children.Count; } }

        internal Transform root { get { return parentTransform == null ? this : parentTransform.root; } }

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }

        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }

        public Vector3 localScale { get { return localScl; } set { localScl = value; } }

        internal Vector3 lossyScale
        {
            get { return parentTransform == null ? localScl : Mul(parentTransform.lossyScale, localScl); }
        }

        public Vector3 position
        {
            get
            {
                return parentTransform == null
                    ? localPos
                    : parentTransform.rotation * Mul(parentTransform.lossyScale, localPos) + parentTransform.position;
            }
            set
            {
                if (parentTransform == null)
                {
                    localPos = value;
                    return;
                }
                Vector3 p = Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
                Vector3 s = parentTransform.lossyScale;
                localPos = new Vector3(Div(p.x, s.x), Div(p.y, s.y), Div(p.z, s.z));
            }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
            set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Transform GetChild(int _index)
        {
            return children[_index];
        }

        public void SetParent(Transform _parent)
        {
            SetParent(_parent, true);
        }

        /// <summary>Moves this under the new parent (null: a root); keeps the world placement when asked.</summary>
        public void SetParent(Transform _parent, bool _worldPositionStays)
        {
            if (_parent == parentTransform)
            {
                return;
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            else
            {
                Engine.Roots.Remove(gameObject);
            }
            parentTransform = _parent;
            if (_parent != null)
            {
                _parent.children.Add(this);
            }
            else if (!gameObject.isAsset)
            {
                Engine.Roots.Add(gameObject);
            }
            if (_worldPositionStays)
            {
                Vector3 ps = _parent == null ? Vector3.one : _parent.lossyScale;
                localScl = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
                position = pos;
                rotation = rot;
            }
            if (gameObject.activeSelf && wasActive != gameObject.activeInHierarchy)
            {
                Engine.ActivationChanged(gameObject, !wasActive);
            }
        }

        /// <summary>
        /// For an object with no parent, this stub does nothing, unlike Unity, which reorders the
        /// scene's root objects.
        /// </summary>
        public void SetSiblingIndex(int _index)
        {
            List<Transform> list = parentTransform != null ? parentTransform.children : null;
            if (list == null)
            {
                return;
            }
            list.Remove(this);
            list.Insert(System.Math.Clamp(_index, 0, list.Count), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        /// <summary>Swaps this Transform for another kind (RectTransform) on the same object, keeping the hierarchy.</summary>
        internal void ReplaceWith(Transform _other)
        {
            _other.owner = owner;
            _other.localPos = localPos;
            _other.localRot = localRot;
            _other.localScl = localScl;
            _other.parentTransform = parentTransform;
            if (parentTransform != null)
            {
                parentTransform.children[parentTransform.children.IndexOf(this)] = _other;
            }
            foreach (Transform child in children)
            {
                child.parentTransform = _other;
                _other.children.Add(child);
            }
            children.Clear();
            owner.components[0] = _other;
            destroyed = true;
        }

        private static Vector3 Mul(Vector3 _a, Vector3 _b)
        {
            return new Vector3(_a.x * _b.x, _a.y * _b.y, _a.z * _b.z);
        }

        private static float Div(float _a, float _b)
        {
            return _b == 0f ? 0f : _a / _b;
        }
    }

    /// <summary>A Transform with a rectangle, for UI objects; the rectangle is sizeDelta around the pivot (centre).</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>
        /// This stub's rect always has the size of sizeDelta, unlike Unity, where the rect also
        /// grows with the distance between the anchors, so the two differ for stretched anchors.
        /// </summary>
        public Rect rect { get { return new Rect(sizeDelta.x, sizeDelta.y); } }
    }
}
