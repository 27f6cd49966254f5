// Stand-in for UnityEngine's Time: a fixed simulated step per frame (headless engine stand-in).
using StandIn;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Game time in seconds since the start; advances by Engine.FrameTime each frame.</summary>
        public static float time { get { return Engine.time; } }

        public static float deltaTime { get { return Engine.FrameTime; } }

        /// <summary>Advances with the simulated frames too, so runs are deterministic, and by Engine.PassRealTime.</summary>
        public static float realtimeSinceStartup { get { return Engine.time + Engine.away; } }
    }
}
