/*
 * Plays camera-shake animation clips through one shared component. Awake registers the component
 * as the static instance, pads the clip list so every CameraShakeType value has a slot, and adds
 * each assigned clip to the Animation component under its name. ShakeCam then plays the clip for a
 * type, and a higher-priority shake can interrupt one that is running.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace aldetor {
	[RequireComponent(typeof(Animation))]
	[DisallowMultipleComponent]
	public class CameraShake : MonoBehaviour {
		public enum CameraShakeType {
			Missile,
			Enemy_Small,
			Enemy_Large
		}

		public List<AnimationClip> CameraShakeAnim = new List<AnimationClip>();
		public List<float> Priorities = new List<float>();
		private float currentPriority = -1;
		
		private static CameraShake instance;
		public static CameraShake Instance { get{ return instance; } }
		
		private Animation animationComp;
		
		void Awake() {
			// A later copy destroys its whole GameObject, so the first instance stays the one that
			// Instance returns.
			if (instance != null && instance.GetInstanceID () != GetInstanceID ()) {
				Destroy (gameObject);
				return;
			}

			instance = this;

			// make sure to have enough entries in animation list
			var max_val = 0;
			foreach (var item in Enum.GetValues( typeof(CameraShakeType) )) {
				if (max_val<(int)item) {
					max_val = (int)item;
				}
			}
			// Example: the values run from 0 to 2, so max_val is 2. With one clip assigned,
			// missing is 2-1+1 = 2, and the list grows to three slots, so every enum value has an
			// index.
			if (CameraShakeAnim.Count <= max_val) {
				var missing = max_val-CameraShakeAnim.Count+1;
				for (int i=0; i<missing; i++) {
					CameraShakeAnim.Add( null );
				}
			}


			animationComp = GetComponent<Animation>();
			
			for (int a = 0; a<CameraShakeAnim.Count; a++) {
				if(CameraShakeAnim[a]) {
					animationComp.AddClip(CameraShakeAnim[a],CameraShakeAnim[a].name);
				}
			}
		}

		public void ShakeCam(CameraShakeType _shakeType) {
			var i = (int)_shakeType;
			if (i>=0 && i<CameraShakeAnim.Count) {
				if ( CameraShakeAnim[i] ) {
					// A shake starts when nothing is playing. While a shake runs, a new one
					// interrupts it only with a strictly higher priority than the last one
					// started, so an equal priority is ignored.
					var playingAnim = !animationComp.isPlaying || 
						(animationComp.isPlaying && 
								currentPriority < Priorities[i]);
					
					if (playingAnim) {
						animationComp.Play(CameraShakeAnim[i].name);
						currentPriority = Priorities[i];
					}
				}
			}
		}
	}
	
}
