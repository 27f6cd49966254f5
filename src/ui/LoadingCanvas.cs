/*
 * Fades an overlay canvas between transparent and opaque over a given duration, driven each frame
 * by a ValueEasing in Update. FadeIn turns blocking on at once. FadeOut only turns it off when its
 * easing ends at alpha 0, and then the overlay is deactivated before the stored callback runs.
 */
using System;
using UnityEngine;
using aldetor.util;

namespace aldetor.ui {
  /// <summary>
  /// Scene-surviving overlay that blocks input while the game waits, e.g. for a purchase or a
  /// login. The first instance wins; later copies destroy their GameObject in Awake.
  /// </summary>
  public class LoadingCanvas : MonoBehaviour {
    private static LoadingCanvas instance;

    public CanvasGroup canvasGroup;

    private ValueEasing alphaEasing;
    private Action easingFinishedCallback;
    private bool blocking;

    public static LoadingCanvas Instance {
      get {
        return instance;
      }
    }

    /// <summary>
    /// True from FadeIn until a FadeOut has finished.
    /// </summary>
    public bool IsBlocking {
      get {
        return blocking;
      }
    }

    private void Awake() {
      if(instance != null && instance != this) {
        UnityEngine.Object.Destroy(this.gameObject);
        return;
      }
      instance = this;
      UnityEngine.Object.DontDestroyOnLoad(this.gameObject);
      // Starts hidden and inactive, which matches IsBlocking being false.
      canvasGroup.alpha = 0;
      canvasGroup.gameObject.SetActive(false);
    }

    public void FadeIn(float _duration, Action _callback=null){
      blocking = true;
      canvasGroup.gameObject.SetActive(true);
      canvasGroup.blocksRaycasts = true;
      // A new fade replaces any pending callback, which then never runs.
      easingFinishedCallback = _callback;
      // The fade starts from the current alpha, so reversing a fade midway continues smoothly
      // rather than jumping.
      alphaEasing = new ValueEasing(canvasGroup.alpha, 1, _duration, SplineEasing.Linear);
    }

    public void FadeOut(float _duration, Action _callback=null){
      easingFinishedCallback = _callback;
      alphaEasing = new ValueEasing(canvasGroup.alpha, 0, _duration, SplineEasing.Linear);
    }

    private void Update(){
      if(alphaEasing != null){
        alphaEasing.Increase(Time.deltaTime);
        canvasGroup.alpha = alphaEasing.Current;
        if(alphaEasing.EndReached){
          alphaEasing = null;
          // A fade that ends at 1 keeps input blocked.
          if(canvasGroup.alpha == 0){
            blocking = false;
            canvasGroup.blocksRaycasts = false;
            canvasGroup.gameObject.SetActive(false);
          }
          if(easingFinishedCallback != null){
            // Cleared before the call, so the callback can start another fade without its new
            // callback being wiped.
            Action actionBuffer = easingFinishedCallback;
            easingFinishedCallback = null;
            actionBuffer();
          }
        }
      }
    }
  }
}
