/*
 * Shows an item reward, with its localized name, description and formatted count, through the
 * looping fade-in, loop and fade-out animation cycle. SetItem fills the display from an item
 * config and keeps a callback. TriggerFadeOut invokes that callback before it plays the fade-out
 * clip. Update moves the state from FadeIn to Loop and from FadeOut to Ended when the current clip
 * stops, firing StateChanged each time.
 */
using System;
using UnityEngine;
using UI = UnityEngine.UI;
using aldetor.config;
using aldetor.util;

namespace aldetor.ui {
  [RequireComponent(typeof(Animation))]
  public class BossRewardMissileStormFX : LoopingFX, IPoolingAware {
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
    /// Texts are read from the item config's localized name and description. The count goes through
    /// GameUtil formatting and LocalizableText.SetText.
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
      // The callback fires at the start of the fade-out, not when Update later reports Ended.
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
