/*
 * Shows an unlocked ability's image, localized name and description through the looping fade-in,
 * loop and fade-out animation cycle. SetAbility fills these fields from the ability config, keeps
 * a reference to the config, and stores a callback. TriggerFadeOut calls that callback and then
 * starts the fade-out clip. Update advances FadeIn to Loop and FadeOut to Ended when the playing
 * clip stops, raising StateChanged on each change. Reset returns the state to Ended and clears
 * rewardTaken.
 */
using System;
using UnityEngine;
using UI = UnityEngine.UI;
using aldetor.config;
using aldetor.util;

namespace aldetor.ui {
  [RequireComponent(typeof(Animation))]
  public class BossRewardUnlockAbilityFX : LoopingFX, IPoolingAware {
    public UI.Image ItemImage;
    public LocalizableText ItemName;
    public UI.Text ItemDescription;
    

    public AnimationClip FadeInAnim;
    public AnimationClip LoopAnim;
    public AnimationClip FadeOutAnim;
    
    private bool rewardTaken;
    private Action transaction;
    private PlayerShipAbilityConfig ability;
    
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


    /// <summary>
    /// The name goes through LocalizableText.SetText, while the description is assigned straight to
    /// a plain Text; both come from the config's localized text.
    /// </summary>
    public void SetAbility(PlayerShipAbilityConfig _ability, Action _transaction){
      transaction = _transaction;
      ItemImage.sprite = _ability.Image;
      ItemName.SetText(_ability.Name.LocalizedText);
      ItemDescription.text = _ability.Description.LocalizedText;
      ability = _ability;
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
      // The callback runs before the fade-out clip starts; if it is null, the fade-out still
      // proceeds.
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
