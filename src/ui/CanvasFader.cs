/*
 * A single persistent full-screen fader that eases a CanvasGroup's alpha to 1 or 0 over a given
 * duration. Fades block raycasts while they run. A fade that ends at alpha 0 hides the group
 * again. Each fade call replaces any running fade and its callback. The callback runs once, after
 * the easing reaches its end.
 */
using System;
using UnityEngine;
using aldetor.util;

namespace aldetor.ui {
  public class CanvasFader : MonoBehaviour {
    private static CanvasFader instance;
    
    public CanvasGroup canvasGroup;

    private ValueEasing alphaEasing;
    private Action easingFinishedCallback;
        
    public static CanvasFader Instance {
      get {
        return instance;
      }
    }    
    
    private void Awake() {
      // A second instance destroys its own GameObject and returns before DontDestroyOnLoad,
      // keeping the first instance.
      if(instance != null && instance != this) {
        UnityEngine.Object.Destroy(this.gameObject);
        return; 
      } else {
        instance = this; 
      }
      
      UnityEngine.Object.DontDestroyOnLoad(this.gameObject);

      canvasGroup.gameObject.SetActive(false);
    }

    private void Start(){
      canvasGroup.alpha = 0;
    }

    public void FadeToBlack(float _duration, Action _callback=null){
      canvasGroup.gameObject.SetActive(true);
      canvasGroup.blocksRaycasts = true;
      easingFinishedCallback = _callback;
      alphaEasing = new ValueEasing(canvasGroup.alpha, 1, _duration, SplineEasing.Linear);
      
    }
    
    public void FadeToTransparent(float _duration, Action _callback=null){
      canvasGroup.gameObject.SetActive(true);
      canvasGroup.blocksRaycasts = true;
      easingFinishedCallback = _callback;
      alphaEasing = new ValueEasing(canvasGroup.alpha, 0, _duration, SplineEasing.Linear);
    }
    
    private void Update(){
      if(alphaEasing != null){
        alphaEasing.Increase(Time.deltaTime);
        canvasGroup.alpha = alphaEasing.Current;
        if(alphaEasing.EndReached){
          alphaEasing = null;
          canvasGroup.blocksRaycasts = false;
          // Only a fully transparent result hides the group; a finished fade to black stays active
          // and visible.
          if(canvasGroup.alpha == 0){
            canvasGroup.gameObject.SetActive(false);
          }
          if(easingFinishedCallback != null){
            // The callback is cleared before it is invoked, so a callback that starts a new fade
            // can set its own callback without losing it.
            Action actionBuffer = easingFinishedCallback;
            easingFinishedCallback = null;
            actionBuffer();
          }
        }
      }
    }
    
  }
}
