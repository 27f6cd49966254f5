// Stand-in for UnityEngine's coroutine handle and yield instructions (headless engine stand-in).
namespace UnityEngine
{
    /// <summary>A running coroutine; yielding it waits until it has finished.</summary>
    public sealed class Coroutine
    {
        internal bool finished;

        internal Coroutine()
        {
        }
    }

    /// <summary>Resumes at the end of the frame, after LateUpdate.</summary>
    public sealed class WaitForEndOfFrame
    {
    }

    /// <summary>An engine job that ends later; yielding it waits until isDone.</summary>
    public class AsyncOperation
    {
        internal bool done;

        public virtual bool isDone { get { return done; } }
    }
}
