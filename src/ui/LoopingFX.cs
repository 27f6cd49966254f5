/*
 * The contract for the staged effects: start, trigger fade-out, read the current state, and
 * subscribe to state changes.
 */
using System;
using UnityEngine;

namespace aldetor.ui {
  public abstract class LoopingFX : MonoBehaviour {
    public abstract event Action<LoopingFXState> StateChanged;
    
    public abstract LoopingFXState State {
      get;
    }
    
    public abstract void StartFx();
    public abstract void TriggerFadeOut();
  }
}
