/*
 * Shows the boss-defeated celebration and then one reward effect, both taken from the object pool
 * and placed under Content. Show starts the defeated effect, and once it reaches its loop,
 * defeatedFxStateChanged spawns a reward effect that matches the configured reward type. A click,
 * the back button or a ten-second timer fades that reward out. When the reward ends, it is
 * released, the dark-matter transaction runs and the defeated effect fades out. When the defeated
 * effect ends, it is released and EndedCallback fires; Reset restarts the timer and registers the
 * back button, and onObjectReleased undoes both listener registrations.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using aldetor.balancing;
using aldetor.config;
using aldetor.items;
using aldetor.util;

namespace aldetor.ui
{
	public class BossSucceededScreen : IScreen, IPoolingAware
	{
		/// <summary>
		/// Catches taps anywhere on the screen. Show adds its listener, and onObjectReleased
		/// removes every listener.
		/// </summary>
		public Button			ClickCatcher;
		public Transform		Content;
		
		public Prefetchable		BossDefeated;
		public Prefetchable		RewardAbility;
		public Prefetchable		RewardCredits;
		public Prefetchable		RewardMedKit;
		public Prefetchable		RewardDarkMatter;
		
		private BossDefeatedFX	bossDefeatedFx;
		private LoopingFX		currentRewardFx;
		private LoopingFX		darkMatterFx;
		
		private Config			config;
		
		/// <summary>
		/// Counts seconds since Reset. Once the count passes 10, autoTriggered stops further
		/// counting, so the automatic advance runs at most once per use.
		/// </summary>
		private float			elapsedTime;
		private bool			autoTriggered;
		
		/// <summary>
		/// Init receives this as the screen data. Any other type leaves config null: no reward
		/// effect is spawned, and EndedCallback is skipped when the defeated effect ends.
		/// </summary>
		public class Config
		{
			public SectorBossConfig.BossReward	Reward;
			public Action						RewardTransaction;
			public double						DarkMatter;
			public Action						DarkMatterTransaction;
			public Action						EndedCallback;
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
		
		public void Reset()
		{
			elapsedTime = 0;
			autoTriggered = false;
			
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}
		
		private void onBackButton()
		{
			onClickCatcher();
		}
		
		public override void Show(bool _firstTime)
		{
			ClickCatcher.onClick.AddListener(onClickCatcher);
			
			GameObject	bossDefeatedFxObject = PooledObjectManager.Instance.GetObject(BossDefeated);
			bossDefeatedFx					 = bossDefeatedFxObject.GetComponent<BossDefeatedFX>();
			
			bossDefeatedFx.transform.SetParent(null, false);
			bossDefeatedFx.transform.SetParent(Content, false);
			bossDefeatedFx.transform.localPosition = Vector3.zero;
			
			bossDefeatedFx.StateChanged += defeatedFxStateChanged;
			bossDefeatedFx.StartFx();
		}

		private void onClickCatcher()
		{
			// Only an effect in its Loop state is faded out, so taps during its intro or fade-out
			// do nothing. The reward effect is checked before the dark-matter one.
			if (currentRewardFx != null && currentRewardFx.State == LoopingFXState.Loop) {
				currentRewardFx.TriggerFadeOut();
			}
			else if (darkMatterFx != null && darkMatterFx.State == LoopingFXState.Loop) {
				darkMatterFx.TriggerFadeOut();
			}
		}
		
		private void Update()
		{
			if (!autoTriggered) {
				elapsedTime += Time.deltaTime;
				
				// If no reward is looping at the ten-second mark, the call does nothing, and
				// because autoTriggered is already set it is not retried.
				if (elapsedTime > 10) {
					autoTriggered = true;
					
					onClickCatcher();
				}
			}
		}
		
		private void defeatedFxStateChanged(LoopingFXState _fxState)
		{
			// The reward effect starts only once the defeated effect loops. Item rewards other
			// than MedKit spawn no effect here.
			if (_fxState == LoopingFXState.Loop && config != null) {
				if (config.Reward.RewardType == SectorBossConfig.BossRewardType.UnlockAbility) {
					GameObject	rewardFxObject = PooledObjectManager.Instance.GetObject(RewardAbility);
					BossRewardUnlockAbilityFX	rewardFx = rewardFxObject.GetComponent<BossRewardUnlockAbilityFX>();
					
					rewardFx.SetAbility(
						config.Reward.Ability,
						config.RewardTransaction
					);
					
					// Detaching and then parenting under Content with worldPositionStays false
					// keeps the pooled object's local values. localPosition is then zeroed so the
					// effect sits at Content's origin.
					rewardFx.transform.SetParent(null, false);
					rewardFx.transform.SetParent(Content, false);
					rewardFx.transform.localPosition = Vector3.zero;
					
					rewardFx.StateChanged += rewardFxStateChanged;
					rewardFx.StartFx();
					
					currentRewardFx = rewardFx;
				}
				
				if (config.Reward.RewardType == SectorBossConfig.BossRewardType.Credits) {
					GameObject	rewardFxObject = PooledObjectManager.Instance.GetObject(RewardCredits);
					BossRewardCreditsFX	rewardFx = rewardFxObject.GetComponent<BossRewardCreditsFX>();
					
					// The reward scales the current sector's per-enemy credits. For example, 200
					// enemy credits × Amount 5 × boost 1.5 gives 1500 credits shown.
					double	credits = SectorBalancing.Instance.GetEnemyCredits(GameProgressManager.Instance.CurrentSector);
					
					credits *= config.Reward.Amount;
					credits *= BoostManager.Instance.GetBoostedValue(BoostQueryType.CreditsDropLevel, false);

					rewardFx.SetCredits(
						credits,
						config.RewardTransaction
					);
					
					rewardFx.transform.SetParent(null, false);
					rewardFx.transform.SetParent(Content, false);
					rewardFx.transform.localPosition = Vector3.zero;
					
					rewardFx.StateChanged += rewardFxStateChanged;
					rewardFx.StartFx();
					
					currentRewardFx = rewardFx;
				}
				
				if (config.Reward.RewardType == SectorBossConfig.BossRewardType.Item) {
					if (config.Reward.Item == ItemType.MedKit) {
						GameObject	rewardFxObject = PooledObjectManager.Instance.GetObject(RewardMedKit);
						BossRewardMedKitFX	rewardFx = rewardFxObject.GetComponent<BossRewardMedKitFX>();
						
						ItemConfig	item = ItemManager.Instance.GetConfigByType(config.Reward.Item);
						
						rewardFx.SetItem(
							item,
							config.Reward.Amount,
							config.RewardTransaction
						);
						
						rewardFx.transform.SetParent(null, false);
						rewardFx.transform.SetParent(Content, false);
						rewardFx.transform.localPosition = Vector3.zero;
						
						rewardFx.StateChanged += rewardFxStateChanged;
						rewardFx.StartFx();
						
						currentRewardFx = rewardFx;
					}
				}
			}
			
			// Unsubscribing before release stops the pooled object from calling this screen when
			// it is reused elsewhere. Clearing the field keeps later code off the released effect.
			if (_fxState == LoopingFXState.Ended) {
				bossDefeatedFx.StateChanged -= defeatedFxStateChanged;
				
				PooledObjectManager.Instance.ReleaseObject(bossDefeatedFx.gameObject);
				
				bossDefeatedFx = null;
				
				if (config != null && config.EndedCallback != null) {
					config.EndedCallback();
				}
			}
		}
		
		private void rewardFxStateChanged(LoopingFXState _loopingFxState)
		{
			// The reward's end drives the rest of the sequence: the dark-matter transaction runs,
			// then the defeated effect fades out and later reaches Ended above.
			if (_loopingFxState == LoopingFXState.Ended) {
				currentRewardFx.StateChanged -= rewardFxStateChanged;
				
				PooledObjectManager.Instance.ReleaseObject(currentRewardFx.gameObject);
				
				currentRewardFx = null;
				
				config.DarkMatterTransaction();
				bossDefeatedFx.TriggerFadeOut();
			}
		}
		
		private void darkMatterFxStateChanged(LoopingFXState _loopingFxState)
		{
			if (_loopingFxState == LoopingFXState.Ended) {
				darkMatterFx.StateChanged -= darkMatterFxStateChanged;
				
				PooledObjectManager.Instance.ReleaseObject(darkMatterFx.gameObject);
				
				darkMatterFx = null;
				
				bossDefeatedFx.TriggerFadeOut();
			}
		}
		
		/// <summary>
		/// Both screen transitions complete at once; the visible animation comes from the pooled
		/// effects.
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
		/// Deserialize reads nothing, so no screen state is restored from this data.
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
