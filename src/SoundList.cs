/*
 * Holds a set of audio clips and picks one at random, either to return it or to play it once on a
 * given source when playing is enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor
{
    [Serializable]
    public class SoundList
    {
        public bool PlaySound;
        public List<AudioClip> Sounds = new List<AudioClip>();

        public SoundList() { }

        public AudioClip GetRandomClip()
        {
            if (this.Sounds.Count > 0)
            {
                // The integer overload of Random.Range excludes its maximum, so the index stays
                // between 0 and Count - 1.
                return this.Sounds[UnityEngine.Random.Range(0, this.Sounds.Count)];
            }
            return null;
        }

        public void PlayRandomSound(AudioSource _source)
        {
            // Plays nothing unless the flag is set, the source is non-null and the list is
            // non-empty. GetRandomClip ignores the flag.
            if (this.PlaySound && _source != null && this.Sounds.Count > 0)
            {
                _source.PlayOneShot(this.Sounds[UnityEngine.Random.Range(0, this.Sounds.Count)]);
            }
        }
    }
}
