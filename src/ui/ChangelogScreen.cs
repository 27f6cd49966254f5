/*
 * A pooled screen with one OK button that calls a callback passed in through Config. Reset
 * registers the back-button handler, and onObjectReleased removes it along with the button
 * listeners. Both the back button and OK go through onButton. Fading in and out completes at once.
 */
using System;
using UnityEngine;
using UI = UnityEngine.UI;

namespace aldetor.ui {
  public class ChangelogScreen : IScreen, IPoolingAware {
    public UI.Button OKButton;

    private Config config;


    public void onObjectReleased(GameObject _releasedObject){
      OKButton.onClick.RemoveAllListeners();
      Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
    }

    public void Reset(){
      Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
    }

    private void onBackButton(){
      onButton();
    }



    public override void Init(ScreenController _screenController, object _data){
      config = _data as Config;
    }

    public override void Show(bool _firstTime){
      OKButton.onClick.AddListener(onButton);
    }

    private void onButton(){
      // The callback is cleared before it is called, so repeated taps or a back press call it at
      // most once for each Config.
      if(config != null && config.EndedCallback != null){
        Action callback = config.EndedCallback;
        config.EndedCallback = null;
        callback();
      }     
    }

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
      public Action EndedCallback;
    }
    
  }
}
