// Stand-in for UnityEngine.Events' UnityEventBase, UnityEvent and UnityEvent<T0> (headless engine stand-in).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>Base of the events: keeps the listeners added at run time, in the order they were added.</summary>
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction _call)
        {
            listeners.Add(_call);
        }

        /// <summary>Calls the listeners present when the call starts.</summary>
        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> _call)
        {
            listeners.Add(_call);
        }

        /// <summary>Calls the listeners present when the call starts.</summary>
        internal void Invoke(T0 _arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray())
            {
                call(_arg0);
            }
        }
    }
}
