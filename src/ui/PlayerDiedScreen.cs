using UnityEngine;
using UnityEngine.UI;
using System;
using aldetor.config;
using aldetor.util;

namespace aldetor.ui {
	[RequireComponent(typeof(Animation))]
	public class PlayerDiedScreen : IScreen, IPoolingAware {
		[Header("Animations")]

		public AnimationClip		StartAnim;
		
		private Animation			animationComp;
	
		public class Config {
			public Action<bool>			EndedCallback;
		}
		
		private Config				config;
		/// <summary>
		/// Holds the callback passed to FadeIn until the start animation finishes.
		/// </summary>
		private Action 				AnimEndedCallback;
		
		private void Awake() {
			this.animationComp = GetComponent<Animation>();
		}
		
		public void onObjectReleased(GameObject _releasedObject) {
		}
		
		/// <summary>
		/// Reset this instance.
		/// </summary>
		public void Reset() {
			this.config		  = null;	
			this.AnimEndedCallback = null;
		}
		
		/// <summary>
		/// Init the specified screenController and _data.
		/// </summary>
		/// <param name="screenController">Screen controller.</param>
		/// <param name="_data">_data has to be null or of type PlayerDiedScreen.Config.</param>
		public override void Init(ScreenController screenController, object _data) {
			this.config = _data as Config; 
		}
		
		/// <summary>
		/// Show this instance.
		/// </summary>
		/// <param name="_firstTime">If set to <c>true</c> _firstTime.</param>
		public override void Show(bool _firstTime) {
		}
		
		private void Update() {
			// The callback runs once after the clip ends, unless Reset clears it or the
			// screen is removed first.
			if (!this.animationComp.isPlaying) {
				if (this.AnimEndedCallback != null) {
					Action callback = this.AnimEndedCallback;
					this.AnimEndedCallback = null;
					callback();
				}
			}
		}
		
		public override void FadeIn(Action _callback) {
			// The fade-in is the death animation, and the screen controller continues only once it
			// has finished.
			this.AnimEndedCallback = _callback;
			
			this.animationComp.Play(this.StartAnim.name);
		}
		
		public override void FadeOut(Action _callback) {
			_callback();
		}
		
		public override SerializableData Serialize() {
			return new SerializableData(1);
		}
		
		public override void Deserialize(SerializableData _data) {
			
		}
	}
}
