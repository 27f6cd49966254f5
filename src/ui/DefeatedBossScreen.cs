using UnityEngine;
using UnityEngine.UI;
using System;
using aldetor;
using aldetor.config;
using aldetor.util;


namespace aldetor.ui {
	/// <summary>
	/// Defeated boss screen.
	/// </summary>
	[RequireComponent(typeof(Animation))]
	public class DefeatedBossScreen : IScreen, IPoolingAware {
		
		/// <summary>
		/// Attributes placed after a doc comment still apply to the field that follows.
		/// </summary>
		[Header("Animations")]
		/// <summary>
		/// The start clip.
		/// </summary>
		public AnimationClip 		StartClip;
		
		/// <summary>
		/// The loop clip.
		/// </summary>
		public AnimationClip 		LoopClip;
		
		/// <summary>
		/// The end clip.
		/// </summary>
		public AnimationClip 		EndClip;

		[Header("Item")]
		/// <summary>
		/// The border.
		/// </summary>
		public Image				Border;
		
		/// <summary>
		/// The item image.
		/// </summary>
		public Image				ItemImage;
		
		/// <summary>
		/// The item name.
		/// </summary>
		public LocalizableText		ItemName;
		
		/// <summary>
		/// The item description.
		/// </summary>
		public Text					ItemDescription;
		
		public LocalizableText		ItemAmount;

		public Button				ClickCatcher;
		
		
		/// <summary>
		/// Amount is only shown for Credits rewards. Item rewards show reward.Amount instead.
		/// </summary>
		public class Config {
			/// <summary>
			/// The ended callback.
			/// </summary>
			public Action		EndedCallback;
			
			public double Amount;
			
			public SectorBossConfig.BossReward reward;
		}


		
			
		private Config				config;
		private Animation			animationComp;
		
		private States 				state;
		
		private enum States : int {
			FadeIn = 0,
			Loop,
			FadeOut,
			Ended
		}

		private void Awake() {
			animationComp = GetComponent<Animation>();
		}
		

		public void onObjectReleased(GameObject _releasedObject) {
			this.ClickCatcher.onClick.RemoveAllListeners();
			
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}
		
		private void OnDestroy()
		{
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}
		
		/// <summary>
		/// Reset this instance.
		/// </summary>
		public void Reset() {
			// Clears the previous config on reuse. Because of this, Init must run after Reset for
			// the reward to show.
			this.config = null;
			
			this.state 	= States.FadeIn;
			
			// The listener is added on every Reset and removed only in onObjectReleased, so each
			// reuse relies on the release having run.
			this.ClickCatcher.onClick.AddListener(onButtonClicked);
			
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}

		/// <summary>
		/// Does nothing on purpose, so the back button cannot skip this screen. Registering it
		/// still keeps the press from reaching other handlers.
		/// </summary>
		private void onBackButton() {
		}


		/// <summary>
		/// Init the specified screenController and _data.
		/// </summary>
		/// <param name="screenController">Screen controller.</param>
		/// <param name="_data">_data has to be null or of type DefeatedBossScreen.Config.</param>
		public override void Init(ScreenController screenController, object _data) {
			config = _data as Config;
			// Abilities get no amount text and Credits keep the previous image and name. The
			// fields therefore keep whatever values the prefab or an earlier use left.
			if (config != null && config.reward != null) {
				SectorBossConfig.BossReward    reward    = config.reward;
				if (reward.RewardType == SectorBossConfig.BossRewardType.UnlockAbility) {
					ItemImage.sprite = 		reward.Ability.Image;
					ItemName.SetText(		reward.Ability.Name.LocalizedText);
					ItemDescription.text = 	reward.Ability.Description.LocalizedText;
				}
				if (reward.RewardType == SectorBossConfig.BossRewardType.Item) {
					ItemConfig				item = ItemManager.Instance.GetConfigByType(reward.Item);
					ItemImage.sprite = 		item.Image;
					ItemName.SetText(		item.Name.LocalizedText);
					ItemDescription.text = 	item.Description.LocalizedText;
					ItemAmount.SetText(		reward.Amount.ToString());
				}
				if (reward.RewardType == SectorBossConfig.BossRewardType.Credits) {
					ItemAmount.SetText(		GameUtil.DoubleToFormatedString(config.Amount));
				}
			}
			
		}
		
		/// <summary>
		/// Show this instance.
		/// </summary>
		/// <param name="_firstTime">If set to <c>true</c> _firstTime.</param>
		public override void Show(bool _firstTime) {
			this.state 	= States.FadeIn;
			this.animationComp.Play(this.StartClip.name);
		}
		
		/// <summary>
		/// Each state moves forward only when the current clip stops. EndedCallback fires once,
		/// when the end clip finishes.
		/// </summary>
		private void Update() {
			if (this.state == States.FadeIn) {
				if (!this.animationComp.isPlaying) {
					this.animationComp.Play(LoopClip.name);
					
					this.state = States.Loop;
				}
			}else if (this.state == States.FadeOut) {
				if (!this.animationComp.isPlaying) {
					this.state = States.Ended;
					if (this.config != null && this.config.EndedCallback != null) {
						this.config.EndedCallback();
					}
				}
			}
		}
		
		private void onButtonClicked() {
			// Clicks during the fade-in are ignored. This prevents the end clip from cutting into
			// the start clip.
			if (this.state == States.Loop) {
				this.animationComp.Play(this.EndClip.name);
				
				this.state = States.FadeOut;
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
