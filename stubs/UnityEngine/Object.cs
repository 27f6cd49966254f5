// Stand-in for UnityEngine's Object: identity, lifetime and null semantics of engine objects (headless engine stand-in).
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    /// <summary>Base of every engine object; a destroyed object compares equal to null and converts to false.</summary>
    public class Object
    {
        private static int lastId;
        private readonly int id = ++lastId;
        private string objectName = "";
        internal bool destroyed;
        internal bool filled;

        public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }

        public int GetInstanceID()
        {
            return id;
        }

        public static implicit operator bool(Object _obj)
        {
            return (object)_obj != null && !_obj.destroyed;
        }

        public static bool operator ==(Object _a, Object _b)
        {
            bool aNull = !_a;
            bool bNull = !_b;
            if (aNull || bNull)
            {
                return aNull == bNull;
            }
            return ReferenceEquals(_a, _b);
        }

        public static bool operator !=(Object _a, Object _b)
        {
            return !(_a == _b);
        }

        public override bool Equals(object _other)
        {
            return _other is Object o ? this == o : _other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return id;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>Destroys the object at the end of the frame; a Component alone, a GameObject with its children.</summary>
        public static void Destroy(Object _obj)
        {
            Engine.QueueDestroy(_obj);
        }

        /// <summary>Keeps the object's root alive across scene loads.</summary>
        public static void DontDestroyOnLoad(Object _obj)
        {
            Engine.KeepOnLoad(_obj);
        }

        /// <summary>Copies a GameObject (or a Component's GameObject) with its children and returns the copy of the original.</summary>
        public static T Instantiate<T>(T _original, Vector3 _position, Quaternion _rotation) where T : Object
        {
            return Engine.Instantiate(_original, _position, _rotation);
        }

        /// <summary>The first live component of type T on an active object in a loaded scene, or null.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject root in new List<GameObject>(Engine.Roots))
            {
                T[] found = root.GetComponentsInChildren<T>();
                if (found.Length > 0)
                {
                    return found[0];
                }
            }
            return null;
        }
    }
}
