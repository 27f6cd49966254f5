/*
 * A screen with no content. Init and Show do nothing, FadeIn and FadeOut call their callbacks at
 * once, and Serialize returns new SerializableData with an argument of 1.
 */
using System;
using UI = UnityEngine.UI;
using UnityEngine;

namespace aldetor.ui {
  public class EmptyScreen : IScreen {


    public override void Init(ScreenController screenController, object _data){
    }

    public override void Show(bool _firstTime){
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

  }
}
