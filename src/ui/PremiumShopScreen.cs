/*
 * Premium shop screen that keeps promotion banners in step with PromotionManager and routes
 * purchase clicks from its entry rows to PremiumShopManager. checkPromotions runs on Reset and on
 * every PromotionsUpdated. It adds a pooled banner at the top of Content for each new premium-shop
 * promotion and releases banners whose promotion has gone. A purchase subscribes success and
 * failure handlers for its duration, and the click catcher or back button ends the screen through
 * Config.EndedCallback once.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using aldetor.config;
using aldetor.util;
using aldetor.tracking;

namespace aldetor.ui
{
	public class PremiumShopScreen : IScreen, IPoolingAware 
	{
		
		public class Config
		{
			public System.Action EndedCallback;
		}
		public Transform Content;
		public Button ClickCatcher;
		public IScreen PurchaseFailed;

		private Config config;
		/// <summary>
		/// Maps a promotion id to the pooled banner object currently placed in Content.
		/// </summary>
		private Dictionary<string,GameObject> activeBanners = new Dictionary<string,GameObject>();
		/// <summary>
		/// Entry rows whose PurchaseClicked is hooked in Show and unhooked in onObjectReleased.
		/// </summary>
		public List<PremiumShopEntryUI> entries = new List<PremiumShopEntryUI>();

		#region IPoolingAware implementation

		public void onObjectReleased (GameObject _releasedObject)
		{
			ClickCatcher.onClick.RemoveAllListeners ();
			for (int i = 0; i < entries.Count; i++) {
				entries [i].PurchaseClicked -= OnPurchaseClicked;
			}
			PromotionManager.Instance.PromotionsUpdated -= checkPromotions;
			Lifecycle.Instance.UnregisterBackButtonCallback (onBackButton);
			PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
			PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;
		}
		private void OnDestroy()
		{
			PromotionManager.Instance.PromotionsUpdated -= checkPromotions;
			PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
			PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;
			Lifecycle.Instance.UnregisterBackButtonCallback (onBackButton);
		}

		public void Reset ()
		{
			PromotionManager.Instance.PromotionsUpdated += checkPromotions;
			Lifecycle.Instance.RegisterBackButtonCallback (onBackButton);
			checkPromotions ();
		}
		private void onBackButton()
		{
			onClickCatcher ();
		}
		#endregion
		public override void Init (ScreenController _screenController, object _data)
		{
			config = _data as Config;
		}

		private void checkPromotions()
		{
			var list = PromotionManager.Instance.GetByShopType (ShopHelper.ShopType.Premium);
			// Ids of every promotion active for the premium shop, used afterwards to find stale
			// banners.
			HashSet<string> ids = new HashSet<string> ();
			for (int i = 0; i < list.Count; i++) 
			{
				var s = list [i];
				ids.Add (s.PromotionId);
				if (!activeBanners.ContainsKey (s.PromotionId))
				{
					var p = PromotionManager.Instance.GetById (s.PromotionId);
					var b =	PooledObjectManager.Instance.GetObject (p.PromoBanner);
					b.transform.SetParent (Content, false);
					// Moving the banner to the first sibling places it above the entry rows, and
					// each newer banner goes above the earlier ones.
					b.transform.SetAsFirstSibling ();
					var banner = b.GetComponent<IPromotionBannerUI> ();
					// A banner without an IPromotionBannerUI component is still placed and
					// tracked, but receives no state.
					if (banner != null)
					{
						banner.SetPromotionState (s);
					}
					activeBanners.Add (p.Id, b.gameObject);
				}
			}
			// Stale keys are collected first and removed in a second loop, because removing from a
			// Dictionary while enumerating its Keys throws. For example, with banners for A and B
			// and active promotions B and C: C gets a new banner, B is kept, and A is released.
			var removeBanners = new List<string> ();
			foreach (string key in activeBanners.Keys) 
			{
				if (!ids.Contains (key))
				{
					removeBanners.Add (key);
				}
			}
			for (int i = 0; i < removeBanners.Count; i++) 
			{
				var s = removeBanners [i];
				var g = activeBanners [s];
				activeBanners.Remove (s);
				PooledObjectManager.Instance.ReleaseObject (g);
			}
		}
		public override void Show (bool _firstTime)
		{
			ClickCatcher.onClick.AddListener (onClickCatcher);
			for (int i = 0; i < entries.Count; i++) {
				entries [i].PurchaseClicked += OnPurchaseClicked;
			}
		}
		private void OnPurchaseClicked (PremiumShopItemConfig _premiumShopItemConfig)
		{
			// Switches to the Shop state and fades the loading canvas in before buying. Both
			// result handlers undo this.
			Lifecycle.Instance.switchState (Lifecycle.LifecycleState.Shop);
			LoadingCanvas.Instance.FadeIn (0.2f, null);
			PremiumShopManager.Instance.PurchaseSucceeded += onPurchaseSucceeded;
			PremiumShopManager.Instance.PurchaseFailed += onPurchaseFailed;
			PremiumShopManager.Instance.Purchase (_premiumShopItemConfig);
		}
		private void onPurchaseFailed(UnityEngine.Purchasing.PurchaseFailureReason _purchaseFailureReason)
		{
			Lifecycle.Instance.switchState (Lifecycle.LifecycleState.Level);
			LoadingCanvas.Instance.FadeOut (0.2f, null);
			PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
			PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;
			var config = new PurchaseFailedScreen.Config ();
			config.Reason = _purchaseFailureReason;
			config.CloseCallback = () => {
				ScreenController.UiFxOverlayInstance.PopScreen ();
			};
			// The failure screen is pushed on the FX overlay controller, and its close callback
			// pops it again.
			ScreenController.UiFxOverlayInstance.PushScreen (PurchaseFailed, config);
		}
		private void onPurchaseSucceeded(PremiumShopItemConfig _premiumShopItemConfig)
		{
			Lifecycle.Instance.switchState (Lifecycle.LifecycleState.Level);
			LoadingCanvas.Instance.FadeOut (0.2f, null);
			PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
			PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;

			var rewardConfig = ShopHelper.Instance.CreateRewardConfig ();
			// Uses the crystal count from the config the store hands back, so a promotional
			// replacement's amount is shown.
			rewardConfig.SetCrystals (_premiumShopItemConfig.Crystals, () => { });
			ShopHelper.Instance.ShowPremiumPurchasedFX (rewardConfig);
		}
		private void onClickCatcher()
		{
			// The tutorial may block the click catcher. When it is allowed, the callback is
			// cleared before the call, so the screen ends only once.
			if (TutorialManager.Instance.IsButtonAllowed ("ClickCatcher") && config != null && config.EndedCallback != null)
			{
				var ec = config.EndedCallback;
				config.EndedCallback = null;
				ec ();
			}
		}
		public override void FadeIn (System.Action _callback)
		{
			_callback ();
		}

		public override void FadeOut (System.Action _callback)
		{
			_callback ();
		}
		public override SerializableData Serialize ()
		{
			return new SerializableData (1);
		}

		public override void Deserialize (SerializableData _data)
		{
		}
	}

}
