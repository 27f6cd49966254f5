/*
 * Shows a credit amount with the same fade-in, loop and fade-out animation cycle as the other
 * looping effects. SetCredits stores a callback and writes the formatted amount into the text
 * field. TriggerFadeOut runs that callback before it starts the fade-out clip. Update moves FadeIn
 * to Loop and FadeOut to Ended when the playing clip stops, raising StateChanged at each step.
 */
using System;
using UnityEngine;
using UI = UnityEngine.UI;
using aldetor.config;
using aldetor.util;

namespace aldetor.ui {
  [RequireComponent(typeof(Animation))]
  public class BossRewardCreditsFX : LoopingFX, IPoolingAware {
    public UI.Text Amount;
    

    public AnimationClip FadeInAnim;
    public AnimationClip LoopAnim;
    public AnimationClip FadeOutAnim;
    
    private LoopingFXState state;
    private Action transaction;
    private bool rewardTaken;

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

    /// <summary>
    /// A null callback is allowed, because TriggerFadeOut checks for it before calling.
    /// </summary>
    public void SetCredits(double _amount, Action _transaction){
      transaction = _transaction;
      Amount.text = GameUtil.DoubleToFormatedString(_amount, false);
    }
    
    public void onObjectReleased(GameObject _releasedObject){
    }


    public void Reset(){
      state = LoopingFXState.Ended;
      rewardTaken = false;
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
      // The stored callback runs on every call to TriggerFadeOut, before the state and clip
      // change.
      if(transaction != null){
        transaction();
      }
      state = LoopingFXState.FadeOut;
      animationComp.Play(FadeOutAnim.name);
    }

    private void Update(){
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
