/*
 * Shows an item reward with its localized name, description and count, animated through fade-in,
 * loop and fade-out. SetItem fills the texts from the item config and stores a callback.
 * TriggerFadeOut runs that callback and then starts the fade-out clip. Update advances FadeIn to
 * Loop and FadeOut to Ended when each clip stops, raising StateChanged after each step, and Reset
 * puts the state back to Ended.
 */
using System;
using UnityEngine;
using UI = UnityEngine.UI;
using aldetor.config;
using aldetor.util;

namespace aldetor.ui {
  [RequireComponent(typeof(Animation))]
  public class BossRewardMedKitFX : LoopingFX, IPoolingAware {
    public UI.Text ItemName;
    public UI.Text ItemDescription;
    public LocalizableText ItemCount;
    
    

    public AnimationClip FadeInAnim;
    public AnimationClip LoopAnim;
    public AnimationClip FadeOutAnim;
    
    private Action transaction;
    
    private LoopingFXState state;

    private Animation animationComp;
    
    public override event Action<LoopingFXState> StateChanged;
    public override LoopingFXState State{
      get {
        return state;
      }
    }
    
    
    /// <summary>
    /// Name and description come from the item config's localized texts. The count is formatted by
    /// GameUtil and set through LocalizableText.SetText rather than assigned directly.
    /// </summary>
    public void SetItem(ItemConfig _item, double _count, Action _transaction){
      transaction = _transaction;
      ItemName.text = _item.Name.LocalizedText;
      ItemDescription.text = _item.Description.LocalizedText;
      ItemCount.SetText(GameUtil.DoubleToFormatedString(_count, false));      
    }

    private void Awake() {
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
      // A null callback is skipped, so the effect can be faded out without any action attached.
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
