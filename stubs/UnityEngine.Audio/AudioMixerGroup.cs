// Stand-in for UnityEngine.Audio's AudioMixerGroup (headless engine stand-in; no sound).
namespace UnityEngine.Audio
{
    /// <summary>A named group of a mixer.</summary>
    public class AudioMixerGroup : Object
    {
    }
}
