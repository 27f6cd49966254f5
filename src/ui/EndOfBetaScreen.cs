/*
 * A pooled screen with a reset button and a click catcher. Each reports to the Config callback,
 * with true for reset and false for the click catcher. Show adds the listeners, and
 * onObjectReleased removes them. Fades complete at once.
 */
using System;
using UI = UnityEngine.UI;
using UnityEngine;
using aldetor.util;

namespace aldetor.ui {
  public class EndOfBetaScreen : IScreen, IPoolingAware {
    public UI.Button ResetButton;
    public UI.Button Clickcatcher;

    private Config config;


    public override void Init(ScreenController _screenController, object _data){
      config = _data as Config;
    }

    public void onObjectReleased(GameObject _releasedObject){
      ResetButton.onClick.RemoveAllListeners();
      Clickcatcher.onClick.RemoveAllListeners();
    }

    public void Reset(){
    }

    public override void Show(bool _firstTime){
      ResetButton.onClick.AddListener(onResetButton);
      Clickcatcher.onClick.AddListener(onClickcatcher);
    }

    private void onClickcatcher(){
      // This callback is not cleared after use, so each click calls it again.
      if(config != null && config.EndedCallback != null){
        config.EndedCallback(false);
      }
    }

 

    private void onResetButton(){
      if(config != null && config.EndedCallback != null){
        config.EndedCallback(true);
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
      public Action<bool> EndedCallback;
    }    
  }
}
