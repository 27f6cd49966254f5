// Stand-in for UnityEngine's GameObject: components, activation and hierarchy queries (headless engine stand-in).
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool keepOnLoad;
        internal readonly bool isAsset;

        public GameObject(string _name)
        {
            name = _name;
            isAsset = Engine.BuildingAsset;
            Transform t = new Transform();
            t.owner = this;
            components.Add(t);
            if (!isAsset)
            {
                Engine.Roots.Add(this);
            }
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any int is stored here and later used as a shift count in the physics layer tests,
        /// whereas Unity rejects layers outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.activeSelfFlag)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>Activates or deactivates the object; components whose active state changes get OnEnable/OnDisable.</summary>
        public void SetActive(bool _value)
        {
            if (_value == activeSelfFlag)
            {
                return;
            }
            bool parentActive = transform.parent == null || transform.parent.gameObject.activeInHierarchy;
            activeSelfFlag = _value;
            if (parentActive)
            {
                Engine.ActivationChanged(this, _value);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type _type)
        {
            foreach (RequireComponent req in _type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1 })
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            if (typeof(Transform).IsAssignableFrom(_type))
            {
                if (_type == typeof(RectTransform) && !(transform is RectTransform))
                {
                    transform.ReplaceWith(new RectTransform());
                }
                return transform;
            }
            Component c = (Component)Activator.CreateInstance(_type, true);
            c.owner = this;
            components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        internal Component GetComponent(Type _type)
        {
            foreach (Component c in components)
            {
                if (_type.IsInstanceOfType(c) && !c.destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found && !c.destroyed)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (t.gameObject.activeInHierarchy)
                {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        /// <summary>This object's and its descendants' components of type T, depth first; inactive objects only when asked.</summary>
        public T[] GetComponentsInChildren<T>(bool _includeInactive)
        {
            List<T> result = new List<T>();
            Collect(this, _includeInactive, result);
            return result.ToArray();
        }

        private static void Collect<T>(GameObject _go, bool _includeInactive, List<T> _result)
        {
            if (!_includeInactive && !_go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in _go.components)
            {
                if (c is T found && !c.destroyed)
                {
                    _result.Add(found);
                }
            }
            foreach (Transform child in _go.transform.children)
            {
                Collect(child.gameObject, _includeInactive, _result);
            }
        }
    }
}
