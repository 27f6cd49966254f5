using UnityEngine;
using UnityEngine.UI;
using System;
using aldetor.config;
using aldetor.util;

namespace aldetor.ui {
	/// <summary>
	/// Incomming boss screen.
	/// </summary>
	[RequireComponent(typeof(Animation))]
	public class IncommingBossScreen : IScreen, IPoolingAware {
		

		private Animation			animationcomp;
		
		public class Config {

					
			/// <summary>
			/// The ended callback.
			/// </summary>
			public Action 		EndedCallback;
		}


		
		private Config			config;
		
		private void Awake() {
			this.animationcomp = GetComponent<Animation>();
		}
		
		public void onObjectReleased(GameObject _releasedObject) {
			
		}
		
		/// <summary>
		/// Reset this instance.
		/// </summary>
		public void Reset() {
			this.config		  = null;	
		}
		
		/// <summary>
		/// Init the specified screenController and _data.
		/// </summary>
		/// <param name="screenController">Screen controller.</param>
		/// <param name="_data">_data has to be null or of type IncommingBossScreen.Config.</param>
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
			// EndedCallback fires once, on the first frame in which no clip is playing,
			// including before any clip has started; the config is then cleared.
			if (!this.animationcomp.isPlaying) {
				if (this.config != null && this.config.EndedCallback != null) {
					Action ended = this.config.EndedCallback;
					this.config = null;
					ended();
				}
			}
		}
		
		public override void FadeIn(Action _callback) {
			_callback();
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
