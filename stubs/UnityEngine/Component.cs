// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour (headless engine stand-in).
using System.Collections;
using StandIn;

namespace UnityEngine
{
    /// <summary>A part of a GameObject; its name is the object's name.</summary>
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } }

        public Transform transform { get { return owner.transform; } }

        public override string name { get { return owner.name; } set { owner.name = value; } }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return owner.GetComponentInChildren<T>();
        }

        public T GetComponentInParent<T>()
        {
            return owner.GetComponentInParent<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return owner.GetComponentsInChildren<T>(false);
        }
    }

    /// <summary>A component that can be switched off; a MonoBehaviour gets OnEnable/OnDisable when that changes.</summary>
    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                Engine.EnabledChanged(this);
            }
        }
    }

    /// <summary>Base of the game's scripts: engine messages are found by name and coroutines run in the frame loop.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool onEnableSent;
        internal bool pending;

        /// <summary>Runs the coroutine up to its first yield now; the rest follows in the frame loop.</summary>
        public Coroutine StartCoroutine(IEnumerator _routine)
        {
            return Engine.StartCoroutine(this, _routine);
        }
    }
}
