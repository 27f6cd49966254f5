/*
 * Plays a looping effect built from three clips. StartFx plays the fade-in clip; when it stops,
 * Update switches to the loop clip and reports Loop. TriggerFadeOut plays the fade-out clip; when
 * it stops, Update reports Ended. Only Loop and Ended go out through StateChanged, while FadeIn
 * and FadeOut are set silently. Reset leaves a pooled instance at Ended, idle until StartFx.
 */
using System;
using UnityEngine;

namespace aldetor.ui
{
    [RequireComponent(typeof(Animation))]
    public class PurchaseSucceededFX : LoopingFX, IPoolingAware
    {
        public AnimationClip FadeInAnim;
        public AnimationClip LoopAnim;
        public AnimationClip FadeOutAnim;

        private LoopingFXState state;
        private Animation animationComp;

        public PurchaseSucceededFX() { }

        public override event Action<LoopingFXState> StateChanged;
        public override LoopingFXState State { get { return state; } }

        void Awake()
        {
            animationComp = GetComponent<Animation>();
        }

        public void onObjectReleased(GameObject _releasedObject)
        {

        }

        public void Reset()
        {
            // Ended makes Update do nothing until StartFx or TriggerFadeOut sets a new state.
            state = LoopingFXState.Ended;
        }

        private void NotifyStateChange()
        {
            if(StateChanged != null)
            {
                StateChanged(state);
            }
        }

        public override void StartFx()
        {
            state = LoopingFXState.FadeIn;
            animationComp.Play(FadeInAnim.name);
        }

        public override void TriggerFadeOut()
        {
            // Accepted from any state; it replaces the clip playing on the same layer.
            state = LoopingFXState.FadeOut;
            animationComp.Play(FadeOutAnim.name);
        }

        void Update()
        {
            if(state == LoopingFXState.FadeIn)
            {
                if(!animationComp.isPlaying)
                {
                    state = LoopingFXState.Loop;
                    animationComp.Play(LoopAnim.name);

                    NotifyStateChange();
                }
            }

            if(state == LoopingFXState.FadeOut)
            {
                if(!animationComp.isPlaying)
                {
                    state = LoopingFXState.Ended;
                    NotifyStateChange();
                }
            }
        }
    }
}
