// Helper of the outside-service stand-ins (not an engine type): runs their answers on a later frame.
using System;
using System.Collections;
using UnityEngine;

namespace StandIn
{
    /// <summary>A kept object whose coroutines deliver service callbacks one frame after the call.</summary>
    internal class ServiceRunner : MonoBehaviour
    {
        private static ServiceRunner runner;

        internal static void NextFrame(Action _action)
        {
            if (!runner)
            {
                GameObject go = new GameObject("StandInServices");
                DontDestroyOnLoad(go);
                runner = go.AddComponent<ServiceRunner>();
            }
            runner.StartCoroutine(later(_action));
        }

        private static IEnumerator later(Action _action)
        {
            yield return null;
            _action();
        }
    }
}
