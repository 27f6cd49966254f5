/*
 * A rewarded-ad free gift button. Every frame, updateButton picks one of three states from the
 * wallet's cooldown and the ad's readiness: counting down, ready to watch, or waiting with a
 * spinner. A click shows the "freeGift" ad with AdvertismentResult as the callback. A finished
 * view records the purchase, marks the gift time, adds diamonds and plays the crystal reward
 * effect. Reset subscribes the click handler and onObjectReleased removes it.
 */
using UnityEngine;
using UnityEngine.UI;
using aldetor.tracking;
using aldetor.config;
using aldetor.util;
using aldetor.statistics;
using UnityEngine.Advertisements;

namespace aldetor.ui
{
	public class FreeGiftShopItemUI : MonoBehaviour, IPoolingAware 
	{
		public Prefetchable LoadingSpinner;

		public ShopItemConfig ShopItem;
		public TutorialAwareButton BuyButton;
		public Text WatchText;
		public Text TimerText;
		public Text UnavailableText;

		private GameObject loadingSpinner;
		/// <summary>
		/// Set while an ad is showing, so a second click cannot start another ad before the result
		/// arrives.
		/// </summary>
		private bool watchingAd;

		#region IPoolingAware implementation

		public void onObjectReleased (GameObject _releasedObject)
		{
			BuyButton.Clicked -= onBuyButton;
		}

		public void Reset ()
		{
			updateButton ();
			BuyButton.Clicked += onBuyButton;
		}
		private void onBuyButton(TutorialAwareButton _button)
		{
			if (!watchingAd)
			{
				watchingAd = true;
				BuyButton.Button.interactable = false;
				var opts = new ShowOptions { resultCallback = AdvertismentResult };
				Lifecycle.Instance.SwitchToAdvertismentMode ();
				Advertisement.Show("freeGift", opts); 
			}
		}
		/// <summary>
		/// Runs for every show result, but only Finished grants the reward. Skipped or failed views
		/// just restore the button and are tracked as not finished.
		/// </summary>
		private void AdvertismentResult(ShowResult _showResult)
		{
			Lifecycle.Instance.SwitchBackFromAdvertismentMode ();
			BuyButton.Button.interactable = true;
			TrackingUtility.TrackAdvertismentPopup ("freeGift", false, true, _showResult==ShowResult.Finished, false);
			if (_showResult == ShowResult.Finished)
			{
				ShopStatistics.Instance.AddPurchase (ShopItem.TrackingId);
				WalletManager.Instance.MarkLastFreeGift ();
				WalletManager.Instance.AddDiamonds (ShopItem.ItemAmount,true);

				var rewardConfig = ShopHelper.Instance.CreateRewardConfig ();
				rewardConfig.SetCrystals (ShopItem.ItemAmount, () => { });
				ShopHelper.Instance.ShowPremiumPurchasedFX (rewardConfig);

				// Records the item's configured currency and amount as spent, even though the gift
				// came from an ad.
				TrackingUtility.TrackCurrencySpent ("shop", ShopItem.TrackingId, ShopItem.Currency.ToString (), ShopItem.CurrencyAmount);
			}

			// Refreshes the button at once instead of waiting for the next Update.
			updateButton ();
			watchingAd = false;
		}
		#endregion
		private void Update()
		{
			updateButton ();
		}
		private void updateButton()
		{
			// The cooldown takes priority: while TotalSeconds is above 0, ad readiness is not
			// checked. For example, 3600 seconds left shows the timer and disables the button.
			// UnavailableText is hidden in every branch.
			var t = WalletManager.Instance.TimeToNextFreeGift;
			if (t.TotalSeconds > 0)
			{
				BuyButton.Button.interactable = false;
				TimerText.gameObject.SetActive (true);
				WatchText.gameObject.SetActive (false);
				UnavailableText.gameObject.SetActive (false);
				TimerText.text = GameUtil.DoubleToCountdownString (t.TotalSeconds);
				if (loadingSpinner != null)
				{
					PooledObjectManager.Instance.ReleaseObject (loadingSpinner);
					loadingSpinner = null;
				}
			}
			else
			{
				TimerText.gameObject.SetActive (false);
				if (Advertisement.IsReady ("freeGift")) 
				{
					BuyButton.Button.interactable = true;
					WatchText.gameObject.SetActive (true);
					UnavailableText.gameObject.SetActive (false);
					if (loadingSpinner != null)
					{
						PooledObjectManager.Instance.ReleaseObject (loadingSpinner);
						loadingSpinner = null;
					}
				}
				else
				{
					BuyButton.Button.interactable = false;
					WatchText.gameObject.SetActive (false);
					UnavailableText.gameObject.SetActive (false);
					// The spinner is fetched only once and reused on later frames in the same
					// state. Either of the other branches releases it.
					if (loadingSpinner == null)
					{
						loadingSpinner = PooledObjectManager.Instance.GetObject (LoadingSpinner);
						loadingSpinner.transform.SetParent (BuyButton.transform, false);
						loadingSpinner.transform.localPosition = Vector3.zero;
					}
				}
			}
		}
	}
}
