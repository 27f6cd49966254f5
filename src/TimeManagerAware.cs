/*
 * Three components copy TimeManager.Instance.TimeFactor into a playback rate every frame. The
 * first sets it as the speed of each listed clip that the Animation is playing, the second as an
 * Animator's speed, and the third as a ParticleSystem's playback speed. Each finds its component
 * in Awake and reads the factor again in Update, so a new factor takes effect on the next frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace aldetor
{
    [RequireComponent(typeof(Animation))]
    public class TimeManagerAwareAnimation : MonoBehaviour
    {
        public Animation AnimationComp;

        /// <summary>
        /// Only clips in this list are scaled, each looked up by its name; a clip played by the
        /// Animation but missing here keeps its own speed.
        /// </summary>
        public List<AnimationClip> Clips;

        void Awake()
        {
            if (AnimationComp == null)
            {
                AnimationComp = GetComponent<Animation>();
            }
        }

        void Update()
        {
            if (AnimationComp.isPlaying)
            {
                float tf = TimeManager.Instance.TimeFactor;

                for (int i = 0; i < Clips.Count; ++i)
                {
                    AnimationClip clip = Clips[i];

                    if (AnimationComp.IsPlaying(clip.name))
                    {
                        AnimationComp[clip.name].speed = tf;
                    }
                }
            }
        }
    }

    public class TimeManagerAwareAnimator : MonoBehaviour, IPoolingAware
    {
        /// <summary>
        /// Stays null if the object has no Animator, in which case Update and Reset do nothing.
        /// </summary>
        Animator animatorComp;

        void Awake()
        {
            animatorComp = GetComponent<Animator>();
        }

        void Update()
        {
            if (animatorComp != null)
                animatorComp.speed = TimeManager.Instance.TimeFactor;
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
        }

        /// <summary>
        /// Called through IPoolingAware when a pooled object is reused; it fires the "init" trigger
        /// on the Animator found in Awake.
        /// </summary>
        public void Reset()
        {
            if (animatorComp != null)
                animatorComp.SetTrigger("init");
        }
    }

    public class TimeManagerAwareParticles : MonoBehaviour
    {
        ParticleSystem particleComp;

        void Awake()
        {
            if (particleComp == null)
            {
                particleComp = GetComponent<ParticleSystem>();
            }
        }

        void Update()
        {
            particleComp.playbackSpeed = TimeManager.Instance.TimeFactor;
        }
    }
}
