/*
 * Shows the current month's daily rewards as pooled cells and lets the player claim today's
 * reward. Show gets the month's list and the claimed-day count from DailyRaffleManager, builds one
 * cell per day under Content, and enables TakeButton only when a reward is available. Taking a
 * reward, by button or by back button, marks it claimed, plays the premium reward effect and then
 * fires EndedCallback; with nothing to take, the callback fires at once. Release returns every
 * cell to the pool and drops the listeners.
 */
using UnityEngine;

using UnityEngine.UI;
using System;
using System.Collections.Generic;
using aldetor.config;
using aldetor.util;

namespace aldetor.ui
{
	public class DailyRaffleScreen : IScreen, IPoolingAware
	{
		public RectTransform Content;
		public Button TakeButton;
	
		[Header("Icons")]
		public Prefetchable Credits;
		public Prefetchable Diamonds;
		public Prefetchable RepairKit;
		public Prefetchable HyperDrive;
	
		private Config config;
		/// <summary>
		/// Cells built by Show, kept so that onObjectReleased can return each one to its pool.
		/// </summary>
		private readonly List<GameObject> cells = new List<GameObject>();

		/// <summary>
		/// The day cells go back to their pools with the screen, so its next showing starts empty.
		/// </summary>
		public void onObjectReleased(GameObject _releasedObject)
		{
			TakeButton.onClick.RemoveAllListeners();
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
			for (int i = 0; i < cells.Count; i++)
			{
				PooledObjectManager.Instance.ReleaseObject(cells[i]);
			}
			cells.Clear();
		}

		public void Reset()
		{
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}

		private void onBackButton()
		{
			onTakeButton();
		}

		/// <summary>
		/// The callback is cleared before it runs, so later calls, such as from a second tap or a
		/// back press, do nothing.
		/// </summary>
		private void CallEndedCallback()
		{
			if (config != null && config.EndedCallback != null)
			{
				Action endedCallback = config.EndedCallback;
				config.EndedCallback = null;
				endedCallback();
			}
		}

		public override void Init(ScreenController _screenController, object _data)
		{
			config = _data as Config;
		
		}

		public override void Show(bool _firstTime)
		{

			List<DailyRaffleConfig.DailyRaffleReward> days = DailyRaffleManager.Instance.GetThisMonthsList();
			int takenDays = DailyRaffleManager.Instance.GetTakenDaysOfThisMonth();
			for (int i = 0; i < days.Count; i++)
			{
				DailyRaffleConfig.DailyRaffleReward day = days[i];

				// Picks the cell prefab that matches this day's reward type.
				Prefetchable prefetchable = null;
				if (day.Type == DailyRaffleConfig.DailyRaffleRewardType.Credits)
				{
					prefetchable = Credits;
				}
				if (day.Type == DailyRaffleConfig.DailyRaffleRewardType.Diamonds)
				{
					prefetchable = Diamonds;
				}
				if (day.Type == DailyRaffleConfig.DailyRaffleRewardType.HyperDrive)
				{
					prefetchable = HyperDrive;
				}
				if (day.Type == DailyRaffleConfig.DailyRaffleRewardType.RepairKit)
				{
					prefetchable = RepairKit;
				}
				GameObject obj = PooledObjectManager.Instance.GetObject(prefetchable);
				obj.transform.SetParent(Content, false);
				cells.Add(obj);
				DailyRaffleEntryUI entryUi = obj.GetComponent<DailyRaffleEntryUI>();
				entryUi.SetDay(i + 1);
				entryUi.SetAmount(day.Amount);
				// Days are claimed in order. With takenDays = 3, indices 0–2 show as taken and
				// index 3 (day 4) gets the next highlight. When every day is taken, no cell is
				// highlighted.
				entryUi.SetTaken(i < takenDays);
				entryUi.SetNextHighlight(i == takenDays);
			}

			TakeButton.interactable = DailyRaffleManager.Instance.IsRewardAvailable;

			TakeButton.onClick.AddListener(onTakeButton);
		}

		private void onTakeButton()
		{
			if (DailyRaffleManager.Instance.IsRewardAvailable)
			{
				// The returned reward carries the type, amount and transaction that are passed to
				// the reward screen's setters below.
				DailyRaffleConfig.RewardWithTransaction reward = DailyRaffleManager.Instance.MarkTodaysRewardTaken();

			
				PremiumRewardScreen.Config rewardConfig = ShopHelper.Instance.CreateRewardConfig();
				rewardConfig.Intro = PremiumRewardScreen.IntroType.DailyRaffle;
				if (reward.Reward.Type == DailyRaffleConfig.DailyRaffleRewardType.Credits)
				{
					rewardConfig.SetCredits(reward.Reward.Amount, reward.Transaction);
				}
				if (reward.Reward.Type == DailyRaffleConfig.DailyRaffleRewardType.RepairKit)
				{
					rewardConfig.SetReapirKits(reward.Reward.Amount, reward.Transaction);
				}
				if (reward.Reward.Type == DailyRaffleConfig.DailyRaffleRewardType.HyperDrive)
				{
					// HyperDrive rewards are granted through the reward screen's missile-storm
					// setter.
					rewardConfig.SetMissileStorms(reward.Reward.Amount, reward.Transaction);
				}
				if (reward.Reward.Type == DailyRaffleConfig.DailyRaffleRewardType.Diamonds)
				{
					rewardConfig.SetCrystals(reward.Reward.Amount, reward.Transaction);
				}

				// CallEndedCallback is passed as the effect's completion action, not called
				// directly here.
				ShopHelper.Instance.ShowPremiumPurchasedFX(rewardConfig,  CallEndedCallback);
			} else
			{
				CallEndedCallback();
			}
		}

		public override void FadeIn(Action _callback)
		{
			_callback();
		}

		public override void FadeOut(Action _callback)
		{
			_callback();
		}

		public override SerializableData Serialize()
		{
			return new SerializableData(1);
		}

		public override void Deserialize(SerializableData _data)
		{
		
		}

		#region Config
		public class Config
		{
			public Action EndedCallback;
		}
		#endregion
	}
}
