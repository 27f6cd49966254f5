/*
 * Drives a three-stage effect on this object's Animation component. StartFx plays the fade-in
 * clip. Update starts the loop clip once fade-in stops, and TriggerFadeOut plays the fade-out
 * clip, after which Update marks the effect Ended. StateChanged is raised only on the two
 * transitions made in Update, to Loop and to Ended, not when StartFx or TriggerFadeOut set a
 * state. Reset returns the state to Ended.
 */
using System;
using UnityEngine;
using aldetor.util;

namespace aldetor.ui {
  [RequireComponent(typeof(Animation))]
  public class BossDefeatedFX : LoopingFX, IPoolingAware {
    public AnimationClip FadeInAnim;
    public AnimationClip LoopAnim;
    public AnimationClip FadeOutAnim;
    
    private LoopingFXState state;
    private Animation animationComp;
    
    public override event Action<LoopingFXState> StateChanged;
    public override LoopingFXState State{
      get {
        return state;
      }
    }

    
    private void Awake(){
      animationComp = GetComponent<Animation>();
    }

    public void onObjectReleased(GameObject _releasedObject){
    }


    public void Reset(){
      state = LoopingFXState.Ended;
    }

    private void NotifyStateChange(){
      if(StateChanged != null){
        StateChanged(state);
      }
    }


    public override void StartFx(){
      state = LoopingFXState.FadeIn;
      animationComp.Play(FadeInAnim.name);
    }

    public override void TriggerFadeOut(){
      state = LoopingFXState.FadeOut;
      animationComp.Play(FadeOutAnim.name);
    }

    private void Update(){
      // The end of a clip is detected by polling isPlaying every frame, so a clip that keeps
      // playing holds the effect in its current state.
      if(state == LoopingFXState.FadeIn && !animationComp.isPlaying){
        state = LoopingFXState.Loop;
        animationComp.Play(LoopAnim.name);
        NotifyStateChange();
      }

      if(state == LoopingFXState.FadeOut && !animationComp.isPlaying){
        state = LoopingFXState.Ended;
        NotifyStateChange();
      }
    }    
  }
}
