// Stand-in for UnityEngine's AudioSource and AudioClip (headless: nothing is heard; what would play is kept).
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip audioClip;
        [SerializeField] private bool looping;
        [SerializeField] private AudioMixerGroup mixerGroup;

        public AudioClip clip { get { return audioClip; } set { audioClip = value; } }

        public bool loop { get { return looping; } set { looping = value; } }

        public AudioMixerGroup outputAudioMixerGroup { get { return mixerGroup; } set { mixerGroup = value; } }

        /// <summary>The clip last started by Play or PlayOneShot (nothing is heard).</summary>
        internal AudioClip lastPlayed;

        public void Play()
        {
            lastPlayed = audioClip;
        }

        public void PlayOneShot(AudioClip _clip)
        {
            lastPlayed = _clip;
        }
    }
}
