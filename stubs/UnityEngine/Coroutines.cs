// Stand-in for UnityEngine's coroutine handle and yield instructions (headless engine stand-in).
namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>A running coroutine; yielding it waits until it has finished.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal bool finished;

        internal Coroutine()
        {
        }
    }

    /// <summary>Waits the given seconds of game time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float _seconds)
        {
            seconds = _seconds;
        }
    }

    /// <summary>Resumes at the end of the frame, after LateUpdate.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>An engine job that ends later; yielding it waits until isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;

        public virtual bool isDone { get { return done; } }
    }
}
