/*
 * Shows a dark matter amount with the looping reward animation cycle. SetDarkMatter stores a
 * callback and formats the amount into the text field. TriggerFadeOut calls the stored callback
 * and then plays the fade-out clip. Update switches FadeIn to Loop, and FadeOut to Ended, when the
 * running clip is no longer playing, and raises StateChanged on each switch.
 */
using System;
using UnityEngine;
using UI = UnityEngine.UI;
using aldetor.config;
using aldetor.util;

namespace aldetor.ui {
  [RequireComponent(typeof(Animation))]
  public class BossRewardDarkMatterFX : LoopingFX, IPoolingAware {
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
    /// The amount is formatted through GameUtil before display, and the callback is held until
    /// TriggerFadeOut.
    /// </summary>
    public void SetDarkMatter(double _amount, Action _transaction){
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
      // The callback runs once per TriggerFadeOut call, ahead of the state change to FadeOut.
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
