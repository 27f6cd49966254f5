/*
 * Plays the dimension reward sequence: a pooled BossDefeatedFX frame whose loop hosts three reward
 * effects shown in turn, first dark matter, then missile storms, then credits. Each reward effect
 * is created only when the previous one reaches Ended and is released, so StateChanged handlers
 * drive the whole chain. A click or the back button fades out whichever reward is looping. When
 * the credits effect ends, the frame fades out, and the frame's Ended state releases it and fires
 * EndedCallback. Each transaction Action is handed to its effect together with the amount to show.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using aldetor.balancing;
using aldetor.config;
using aldetor.util;
using aldetor.items;

namespace aldetor.ui
{
	public class DimensionRewardScreen : IScreen, IPoolingAware
	{
		public Button			ClickCatcher;
		public Transform		Content;
		
		public Prefetchable		BossDefeated;
		public Prefetchable		RewardMissileStorm;
		public Prefetchable		RewardCredits;
		public Prefetchable		RewardDarkMatter;
		
		private BossDefeatedFX	dimensionFx;
		private LoopingFX		darkMatterFx;
		private LoopingFX		missileStormFx;
		private LoopingFX		creditFx;
		
		private Config			config;
		
		/// <summary>
		/// Init receives this as its data, and the amounts reach the effects unscaled. If the data
		/// is not a Config, the chain never starts and EndedCallback is never invoked.
		/// </summary>
		public class Config
		{
			public double		DarkMatter;
			public Action		DarkMatterTransaction;
			public double		MissileStorms;
			public Action		MissileStormTransaction;
			public double		Credits;
			public Action		CreditsTransaction;
			public Action		EndedCallback;
		}
		
		public override void Init(ScreenController _screenController, object _data)
		{
			config = _data as Config;
		}
		
		public void onObjectReleased(GameObject _releasedObject)
		{
			ClickCatcher.onClick.RemoveAllListeners();
			
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}
		
		private void OnDestroy()
		{
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}
		
		/// <summary>
		/// Only the back button is registered here. There is no timeout, so the sequence advances
		/// only on clicks or back presses.
		/// </summary>
		public void Reset()
		{
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}
		
		private void onBackButton()
		{
			onClickCatcher();
		}
		
		public override void Show(bool _firstTime)
		{
			// Added on each Show and removed only in onObjectReleased.
			ClickCatcher.onClick.AddListener(onClickCatcher);
			
			GameObject	dimensionFxObject = PooledObjectManager.Instance.GetObject(BossDefeated);
			dimensionFx               	  = dimensionFxObject.GetComponent<BossDefeatedFX>();
			
			dimensionFx.transform.SetParent(null, false);
			dimensionFx.transform.SetParent(Content, false);
			
			dimensionFx.StateChanged += dimmensionFxStateChanged;
			dimensionFx.StartFx();
		}

		private void onClickCatcher()
		{
			// Only a looping effect is faded out. Because each reward is created only after the
			// previous one is released and its field nulled, a click moves the chain one step.
			if (creditFx != null && creditFx.State == LoopingFXState.Loop) {
				creditFx.TriggerFadeOut();
			}
			
			if (missileStormFx != null && missileStormFx.State == LoopingFXState.Loop) {
				missileStormFx.TriggerFadeOut();
			}
			else if (darkMatterFx != null && darkMatterFx.State == LoopingFXState.Loop) {
				darkMatterFx.TriggerFadeOut();
			}
		}
		
		private void dimmensionFxStateChanged(LoopingFXState _fxState)
		{
			// Reaching the frame's loop starts the first reward. config is checked only here; the
			// later handlers are subscribed only after this branch has run with a non-null config.
			if (_fxState == LoopingFXState.Loop && this.config != null) {
				GameObject						rewardFxObject = PooledObjectManager.Instance.GetObject(RewardDarkMatter);
				BossRewardDarkMatterFX			rewardFx 	   = rewardFxObject.GetComponent<BossRewardDarkMatterFX>();
				
				rewardFx.SetDarkMatter(
					this.config.DarkMatter,
					this.config.DarkMatterTransaction
				);
				
				rewardFx.transform.SetParent(null, false);
				rewardFx.transform.SetParent(Content, false);
				
				rewardFx.StateChanged += darkMatterFxStateChanged;
				rewardFx.StartFx();
				
				this.darkMatterFx = rewardFx;
			}
			if (_fxState == LoopingFXState.Ended) {
				// As on the boss screen, the handler is unsubscribed here before the effect
				// returns to the pool.
				dimensionFx.StateChanged -= dimmensionFxStateChanged;
				PooledObjectManager.Instance.ReleaseObject(dimensionFx.gameObject);
				
				dimensionFx = null;
				
				if (config != null && config.EndedCallback != null) {
					config.EndedCallback();
				}
			}
		}
		
		private void darkMatterFxStateChanged(LoopingFXState _loopingFxState)
		{
			// Releasing dark matter at once requests the missile-storm effect, built from the
			// MissileStorm item config with config.MissileStorms as its amount.
			if (_loopingFxState == LoopingFXState.Ended) {
				darkMatterFx.StateChanged -= darkMatterFxStateChanged;
				PooledObjectManager.Instance.ReleaseObject(darkMatterFx.gameObject);
				
				darkMatterFx = null;
				
				
				GameObject missileFxObject = PooledObjectManager.Instance.GetObject(RewardMissileStorm);
				BossRewardMissileStormFX rewardFx = missileFxObject.GetComponent<BossRewardMissileStormFX>();
				
				rewardFx.SetItem(
					ItemManager.Instance.GetConfigByType(ItemType.MissileStorm),
					config.MissileStorms,
					config.MissileStormTransaction
				);
				
				rewardFx.transform.SetParent(null, false);
				rewardFx.transform.SetParent(Content, false);
				
				rewardFx.StateChanged += missileStormFxStateChanged;
				rewardFx.StartFx();
				
				missileStormFx = rewardFx;
			}
		}
		
		private void missileStormFxStateChanged(LoopingFXState _loopingFxState)
		{
			// The same hand-off follows: the missile-storm effect is released and the credits
			// effect takes its place under Content.
			if (_loopingFxState == LoopingFXState.Ended) {
				missileStormFx.StateChanged -= missileStormFxStateChanged;
				PooledObjectManager.Instance.ReleaseObject(missileStormFx.gameObject);
				
				missileStormFx = null;
				
				GameObject creditsFxObject = PooledObjectManager.Instance.GetObject(RewardCredits);
				BossRewardCreditsFX	rewardFx = creditsFxObject.GetComponent<BossRewardCreditsFX>();
				
				rewardFx.SetCredits(
					this.config.Credits,
					this.config.CreditsTransaction
				);
				
				rewardFx.transform.SetParent(null, false);
				rewardFx.transform.SetParent(Content, false);
				
				rewardFx.StateChanged += creditsFxStateChanged;
				rewardFx.StartFx();
				
				creditFx = rewardFx;
			}
		}
		
		private void creditsFxStateChanged(LoopingFXState _loopingFxState)
		{
			// Credits is the last reward. Its end fades out the frame, whose Ended state in
			// dimmensionFxStateChanged finishes the screen.
			if (_loopingFxState == LoopingFXState.Ended) {
				creditFx.StateChanged -= creditsFxStateChanged;
				PooledObjectManager.Instance.ReleaseObject(creditFx.gameObject);
				
				creditFx = null;
				
				dimensionFx.TriggerFadeOut();
			}
		}
		
		/// <summary>
		/// Screen transitions complete at once; the visuals come from the pooled effects.
		/// </summary>
		public override void FadeIn(Action _callback)
		{
			_callback();
		}
		
		public override void FadeOut(Action _callback)
		{
			_callback();
		}
		
		/// <summary>
		/// Deserialize reads nothing, so no screen state is restored.
		/// </summary>
		public override SerializableData Serialize()
		{
			return new SerializableData(1);
		}
		
		public override void Deserialize(SerializableData _data)
		{
		}
	}
}
