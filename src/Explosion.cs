/*
 * Drives a pooled explosion effect. Enabling it plays one random sound, and Reset can trigger a
 * camera shake. Update keeps the particle systems at the game's time factor and hands the object
 * back to the pool once none of them is still alive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor {
	[RequireComponent(typeof(AudioSource))]
	[DisallowMultipleComponent]
	public class Explosion : MonoBehaviour, IPoolingAware {

		public bool WithCameraShake =false;
		public CameraShake.CameraShakeType Shake;

		public bool WithSound = false;
		
		public bool TimeManagerAware = false;
		
		private AudioSource audioSource;
		public List<AudioClip> Sounds = new List<AudioClip>();
		
		
		public List<ParticleSystem> particles = new List<ParticleSystem>();
		
		void Awake() {
			audioSource = GetComponent<AudioSource>();
		}
		
		void Update() {
			var mul = TimeManager.Instance.TimeFactor;
			var active = false;
			for (int i = 0; i<particles.Count; i++) {
				if(TimeManagerAware) {
					 particles[i].playbackSpeed=mul;
				}
				if (particles[i].IsAlive()) {
					active = true;
				}
			}
			
			// With an empty particle list, active stays false on the first Update, so the object
			// is released at once.
			if (!active) {
				PooledObjectManager.Instance.ReleaseObject(this.gameObject);
			}
		}
		
		public void onObjectReleased(GameObject _releasedObject) {
		}
		
		void OnEnable() {
			if (WithSound) {
				if (audioSource!=null) {
					var clipNr = UnityEngine.Random.Range( 0, Sounds.Count );
					audioSource.PlayOneShot( Sounds[clipNr] );
				}
			}
		}
		
		public void Reset(){
			if (WithCameraShake) {
				CameraShake.Instance.ShakeCam( Shake );
			}
		}
	}
}
