using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Runs one-shot callbacks keyed by the event name that a Unity animation event passes to
/// onAnimationEvent.
/// </summary>
public class AnimationEventReceiver : MonoBehaviour
{
    /// <summary>
    /// Holds the list of callbacks to process for a particular event.
    /// </summary>
    Dictionary<string, List<System.Action>> callbacks = new Dictionary<string, List<System.Action>>();

    /// <summary>
    /// How to attach to the desired event.
    /// </summary>
    /// <param name="_event">The event to attach to.</param>
    /// <param name="_callback">The callback to execute.</param>
    /// <remarks>
    /// The callback is executed once, the next time the event is received.
    /// </remarks>
    public void WaitForEvent(string _event, System.Action _callback) 
    {
        if(! callbacks.ContainsKey(_event)) {
            callbacks.Add(_event, new List<System.Action>());
        }

        callbacks[ _event ].Add(_callback);
    }

    /// <summary>
    /// This callback is triggered by an event in the unity animation.
    /// </summary>
    /// <param name="_event">The event name.</param>
    public void onAnimationEvent(string _event)
    {
        // Events that no one is waiting for are ignored.
        if(callbacks.ContainsKey(_event))
        {
            List<System.Action> array = callbacks[ _event ];
            // The list is swapped out before the callbacks run. A callback that waits for the same
            // event again is kept for the next occurrence instead of running now or changing the
            // list being iterated.
            callbacks[ _event ] = new List<System.Action>();

            for(int i = 0; i < array.Count; ++i) 
            {
                // If a callback throws, the remaining ones in this batch do not run and are
                // already dropped.
                array[ i ]();
            }
        }
    }
}
