/*
 * A pooled menu screen that wires its buttons in Show and unwires them in onObjectReleased, so the
 * two must pair up for each use of the instance. Show creates one pooled entry for each sector
 * below the highest reached that has an unlock. Each tap goes through onAbility, which clears that
 * ability from the other slots, assigns it and then redraws every slot image from AbilityManager.
 * Closing runs the config's callback once per config.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UI = UnityEngine.UI;
using aldetor.config;

namespace aldetor.ui {
  /// <summary>
  /// Lists the abilities unlocked by the bosses beaten so far; tapping one puts it into the
  /// selected slot (slot 0 until another slot is tapped), taking it out of any other slot.
  /// </summary>
  public class AbilityMenuScreen : IScreen, IPoolingAware {
    /// <summary>
    /// The index in these arrays is the ability slot. Assigning and drawing take the slot count
    /// from SlotImages, while wiring takes it from SlotButtons.
    /// </summary>
    public UI.Button[] SlotButtons = new UI.Button[3];
    public UI.Image[] SlotImages = new UI.Image[3];
    /// <summary>
    /// Pooled list entry carrying an AbilityButton.
    /// </summary>
    public Prefetchable AbilityEntry;
    public Transform Content;
    public UI.Button CloseButton;

    private Config config;
    /// <summary>
    /// The slot that the next tapped ability goes into; Init resets it to 0.
    /// </summary>
    private int selectedSlot;
    private readonly List<AbilityButton> entries = new List<AbilityButton>();

    public void onObjectReleased(GameObject _releasedObject){
      CloseButton.onClick.RemoveAllListeners();
      for(int i = 0; i < SlotButtons.Length; i++){
        SlotButtons[i].onClick.RemoveAllListeners();
      }
      // Undoes the registration made in Reset, so a released screen stops reacting to the back
      // button.
      Lifecycle.Instance.UnregisterBackButtonCallback(onClose);
      for(int i = 0; i < entries.Count; i++){
        entries[i].Clicked -= onAbility;
        // The handler is detached before the entry goes back to the pool, or a reused entry would
        // still call this screen.
        PooledObjectManager.Instance.ReleaseObject(entries[i].gameObject);
      }
      entries.Clear();
    }

    public void Reset(){
      Lifecycle.Instance.RegisterBackButtonCallback(onClose);
    }

    public override void Init(ScreenController _screenController, object _data){
      config = _data as Config;
      selectedSlot = 0;
    }

    public override void Show(bool _firstTime){
      CloseButton.onClick.AddListener(onClose);
      for(int i = 0; i < SlotButtons.Length; i++){
        // Copied on each pass so every listener captures its own index; capturing i would give all
        // three buttons the value 3.
        int slot = i;
        SlotButtons[i].onClick.AddListener(() => selectedSlot = slot);
      }

      // An ability is unlocked by beating the boss of its UnlockSector.
      for(int sector = 1; sector < GameProgressManager.Instance.HighestSector; sector++){
        PlayerShipAbilityConfig ability = AbilityManager.Instance.GetAbilityUnlock(sector);
        if(ability != null){
          AbilityButton entry = PooledObjectManager.Instance.GetObject(AbilityEntry).GetComponent<AbilityButton>();
          // Passing false keeps the prefab's local layout rather than its world position.
          entry.transform.SetParent(Content, false);
          entry.SetAbility(ability);
          entry.Clicked += onAbility;
          entries.Add(entry);
        }
      }
      showSlots();
    }

    /// <summary>
    /// An ability that is active or cooling down cannot be moved.
    /// </summary>
    private void onAbility(PlayerShipAbilityConfig _ability){
      if(!AbilityManager.Instance.IsAssignable(_ability)){
        return;
      }
      for(int i = 0; i < SlotImages.Length; i++){
        // Compared by reference. With selectedSlot 0 and the ability in slot 2, slot 2 is emptied
        // and slot 0 takes the ability.
        if(i != selectedSlot && AbilityManager.Instance.GetAbilityInSlot(i) == _ability){
          AbilityManager.Instance.AssignAbility(i, null);
        }
      }
      AbilityManager.Instance.AssignAbility(selectedSlot, _ability);
      showSlots();
    }

    private void showSlots(){
      for(int i = 0; i < SlotImages.Length; i++){
        PlayerShipAbilityConfig ability = AbilityManager.Instance.GetAbilityInSlot(i);
        // A slot with no ability shows no sprite.
        SlotImages[i].sprite = ability != null ? ability.Image : null;
      }
    }

    private void onClose(){
      if(config != null && config.CloseCallback != null){
        // The callback is cleared before it runs, so a close button tap plus a back key press
        // cannot call it twice.
        Action callback = config.CloseCallback;
        config.CloseCallback = null;
        callback();
      }
    }

    /// <summary>
    /// No animation; the callback runs at once.
    /// </summary>
    public override void FadeIn(Action _callback){
      _callback();
    }

    public override void FadeOut(Action _callback){
      _callback();
    }

    public override SerializableData Serialize(){
      // The screen saves no state of its own.
      return new SerializableData(1);
    }

    public override void Deserialize(SerializableData _data){
    }

    public class Config {
      public Action CloseCallback;
    }
  }
}
