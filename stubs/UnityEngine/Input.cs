// Stand-in for UnityEngine's Input, Touch, TouchPhase and KeyCode: no device; input comes from StandIn.Engine (headless).
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public enum KeyCode
    {
        Escape = 27,
        J = 106
    }

    public struct Touch
    {
        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }

    /// <summary>What Engine handed in for the current frame: touches, and keys pressed (down this frame, up the next).</summary>
    public static class Input
    {
        private static Touch[] frameTouches = new Touch[0];
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();

        public static Touch[] touches { get { return (Touch[])frameTouches.Clone(); } }

        public static int touchCount { get { return frameTouches.Length; } }

        public static bool GetKeyDown(KeyCode _key)
        {
            return down.Contains(_key);
        }

        public static bool GetKeyUp(KeyCode _key)
        {
            return up.Contains(_key);
        }

        /// <summary>Takes the frame's input from Engine: its touches and pressed keys, then clears them there.</summary>
        internal static void BeginFrame()
        {
            frameTouches = Engine.Touches.ToArray();
            Engine.Touches.Clear();
            up.Clear();
            up.UnionWith(down);
            down.Clear();
            down.UnionWith(Engine.pressedKeys);
            Engine.pressedKeys.Clear();
        }

        internal static void Clear()
        {
            frameTouches = new Touch[0];
            down.Clear();
            up.Clear();
        }
    }
}
