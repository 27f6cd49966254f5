/*
 * Shows a ship-part reward: its name, its icon, a glow for its rarity, tier stars and a fragment
 * progress bar. It then animates one fragment being added. SetShipPart fills the display from the
 * part config and from the fragment count read from ShipManager, and keeps the part for use in
 * Update. When the fade-in clip stops, Update starts the loop clip and tweens the bar up by one
 * fragment, lighting and pulsing the next star if that fills the tier. TriggerFadeOut runs the
 * stored callback and plays the fade-out clip, and Update marks the effect Ended once that clip
 * stops.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI = UnityEngine.UI;
using aldetor.util;
using aldetor.config;

namespace aldetor.ui {
  [RequireComponent(typeof(Animation))]
  public class BossRewardShipPartFX : LoopingFX, IPoolingAware {
    public List<UnlockStar> Stars = new List<UnlockStar>();
    public UI.Image Image;
    public UI.Text ItemName;
    public UI.Text ItemDescription;
    public LocalizableText ItemCount;
    public ProgressBarWithText Progress;
    [Header("Rarity Glows")]
    public GameObject CommonGlow;
    public GameObject AdvancedGlow;
    public GameObject RareGlow;
    public GameObject EliteGlow;
    public GameObject UniqueGlow;
    
    [Header("Animations")]
    public AnimationClip FadeInAnim;
    public AnimationClip LoopAnim;
    public AnimationClip FadeOutAnim;
    
    
    private Action transaction;
    private ShipPartConfig shipPart;
    
    private LoopingFXState state;

    private Animation animationComp;
    
    public override event Action<LoopingFXState> StateChanged;
    public override LoopingFXState State{
      get {
        return state;
      }
    }
    
    
    public void SetShipPart(ShipPartConfig _shipPart, Action _transaction){
      shipPart = _shipPart;
      transaction = _transaction;
      ItemName.text = _shipPart.Name.LocalizedText;
      Image.sprite = _shipPart.Icon;

      // Exactly one glow is active for each of the five listed rarities; any other rarity value
      // leaves all five off.
      CommonGlow.SetActive(_shipPart.Rarity == ShipPartRarity.Common);
      AdvancedGlow.SetActive(_shipPart.Rarity == ShipPartRarity.Advanced);
      RareGlow.SetActive(_shipPart.Rarity == ShipPartRarity.Rare);
      EliteGlow.SetActive(_shipPart.Rarity == ShipPartRarity.Elite);
      UniqueGlow.SetActive(_shipPart.Rarity == ShipPartRarity.Unique);


      
      
      int collectedFragments = ShipManager.Instance.GetCollectedFragments(_shipPart.Id);
      int currentTier = _shipPart.Modifier.GetTier(collectedFragments);
      // Stars with an index below currentTier are lit. For example, with currentTier 2, stars 0
      // and 1 are on and the rest are off.
      for(int i=0;i<Stars.Count;i++){
        Stars[i].SetState(i<=(currentTier-1));
      }
      
      // The bar shows progress inside the current tier. For example, with 7 fragments collected
      // and tier bounds of 5 and 10, it displays 2 out of 5.
      int min = _shipPart.Modifier.GetFragmentsForTier(currentTier-1);
      int max = _shipPart.Modifier.GetFragmentsForTier(currentTier);
      Progress.SetValues(collectedFragments-min, max-min);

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
        
        // The tier and its bounds are read again from ShipManager here, so the tween starts from
        // the count held at the moment the loop begins.
        int collectedFragments = ShipManager.Instance.GetCollectedFragments(shipPart.Id);
        int currentTier = shipPart.Modifier.GetTier(collectedFragments);

        int otherFragmentsMin = shipPart.Modifier.GetFragmentsForTier(currentTier-1);
        int otherFragmentsMax = shipPart.Modifier.GetFragmentsForTier(currentTier);
        
        
        int beforeCollectedFragments = collectedFragments-otherFragmentsMin;
        // For example, with 7 collected and bounds of 5 and 10, this gives a start of 2 and a tier
        // size of 5; the bar then tweens from 2 to 3 out of 5.
        int tweenDestinationFragments = otherFragmentsMax-otherFragmentsMin;
        
        Progress.TweenValues(beforeCollectedFragments, beforeCollectedFragments+1, tweenDestinationFragments, 1, () => {
          // In the callback given to the tween: if the added fragment fills the tier, such as 4
          // becoming 5 of 5, the star at index currentTier, the first unlit one, is lit and
          // pulsed.
          if(beforeCollectedFragments+1 == tweenDestinationFragments){
            Stars[currentTier].SetState(true);
            Stars[currentTier].Pulse();
          }
        });
        
        NotifyStateChange();
      }

      if(state == LoopingFXState.FadeOut && !animationComp.isPlaying){
        state = LoopingFXState.Ended;
        NotifyStateChange();
      }
    }    
  }
}
