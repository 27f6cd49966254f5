/*
 * Shows a crystal amount using the fade-in, loop and fade-out animation cycle shared by the reward
 * effects. SetCrystals keeps a callback and puts the formatted amount in the text field.
 * TriggerFadeOut invokes that callback and then plays the fade-out clip. Each frame, Update
 * advances FadeIn to Loop or FadeOut to Ended once the current clip has stopped, and raises
 * StateChanged after each change.
 */
using System;
using UnityEngine;
using UI = UnityEngine.UI;
using aldetor.config;
using aldetor.util;

namespace aldetor.ui {
  [RequireComponent(typeof(Animation))]
  public class BossRewardCrystalsFX : LoopingFX, IPoolingAware {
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
    /// The callback may be null; it is only invoked later, from TriggerFadeOut, and only when set.
    /// </summary>
    public void SetCrystals(double _amount, Action _transaction){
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
      // Runs the callback first, so it fires when the fade-out starts rather than when the effect
      // reaches Ended.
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
