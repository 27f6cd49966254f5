/*
 * A pooled screen whose only behavior is the click. Show adds the listener and onObjectReleased
 * removes all listeners, so a reused popup does not pile up listeners from earlier uses.
 */
using System;
using UnityEngine;
using UI = UnityEngine.UI;

namespace aldetor.ui {
  /// <summary>
  /// Tutorial message on the tutorial screen layer; a click on it runs the one-shot
  /// ClickCallback, if the step waits for one.
  /// </summary>
  public class TutorialPopup : IScreen, IPoolingAware {
    public UI.Button ClickButton;

    private Config config;

    public void onObjectReleased(GameObject _releasedObject){
      ClickButton.onClick.RemoveAllListeners();
    }

    public void Reset(){
    }

    public override void Init(ScreenController _screenController, object _data){
      // If the data is of another type, config is null and clicks do nothing.
      config = _data as Config;
    }

    public override void Show(bool _firstTime){
      ClickButton.onClick.AddListener(onClick);
    }

    private void onClick(){
      if(config != null && config.ClickCallback != null){
        Action callback = config.ClickCallback;
        // Cleared first, so repeated clicks run the callback only once per config.
        config.ClickCallback = null;
        callback();
      }
    }

    /// <summary>
    /// Shows and hides without animation.
    /// </summary>
    public override void FadeIn(Action _callback){
      _callback();
    }

    public override void FadeOut(Action _callback){
      _callback();
    }

    public override SerializableData Serialize(){
      return new SerializableData(1);
    }

    public override void Deserialize(SerializableData _data){
    }

    public class Config {
      public Action ClickCallback;
    }
  }
}
