/*
 * A Button that can set the label on an optional Text; SetText does nothing when no Text is
 * assigned.
 */
using UnityEngine;
using UI = UnityEngine.UI;

namespace aldetor.ui {
  public class ButtonWithText : UI.Button {
    public UI.Text TextObject;
    
    public void SetText(string _text){
      if(TextObject != null){
        TextObject.text = _text;
      }
    }
  }
}
