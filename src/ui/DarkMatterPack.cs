/*
 * Shows a buyable dark matter package inside a promotion banner. The amount comes from the wallet,
 * scaled by the item's DarkMatterFactor. The price comes from the store product, and the countdown
 * comes from the promotion state passed to SetPromotionState. Reset fills the labels and
 * subscribes to store, boost and button events, and onObjectReleased and OnDestroy take those
 * subscriptions back off. A click starts a purchase whose success or failure handler returns to
 * the level state, fades the loading canvas out and removes both result handlers.
 */
using UnityEngine;
using aldetor.config;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using aldetor.util;
using aldetor.tracking;

namespace aldetor.ui
{
	public class DarkMatterPack : MonoBehaviour, IPoolingAware, IPromotionBannerUI 
	{
		public PremiumShopItemConfig PremiumItem;
		public IScreen PurchaseFailed;
		public Prefetchable LoadingSpinner;

		public Text DarkMatterAmount;
		public Text Timer;
		public Button BuyButton;
		public Text Price;

		private PromotionManager.PromotionState promoState;
		private PromotionConfig promo;
		private GameObject loadingSpinner;
		/// <summary>
		/// Last computed package amount. The success handler passes this value to the reward
		/// effect, so it reflects the boosts at the latest Reset or boost update.
		/// </summary>
		private double dmAmount;

		#region IPoolingAware implementation

		public void onObjectReleased (GameObject _releasedObject)
		{
			PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;
			BuyButton.onClick.RemoveAllListeners ();
			BoostManager.Instance.BoostsUpdated -= onBoostsChanged;
			PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
			PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;
		}

		private void OnDestroy()
		{
			PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;
			BoostManager.Instance.BoostsUpdated -= onBoostsChanged;
			PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
			PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;
		}
		/// <summary>
		/// Reset adds its handlers every time it runs, so each call must be paired with
		/// onObjectReleased; otherwise the same handler would be attached twice.
		/// </summary>
		public void Reset ()
		{
			// calculate current dark matter amount
			dmAmount = WalletManager.Instance.GetDarkMatterPackageAmount (PremiumItem.DarkMatterFactor);
			DarkMatterAmount.text = GameUtil.DoubleToFormatedString (dmAmount,false);

			// Does nothing until SetPromotionState has supplied a state.
			updateTimer ();
			// If the store is not ready, a pooled spinner sits on the disabled button until
			// onStoreInitialized fills in the price.
			if (!PremiumShopManager.Instance.IsInitialized)
			{
				loadingSpinner = PooledObjectManager.Instance.GetObject (LoadingSpinner);
				loadingSpinner.transform.SetParent (BuyButton.transform, false);
				loadingSpinner.transform.localPosition = Vector3.zero;

				BuyButton.interactable = false;
				PremiumShopManager.Instance.StoreInitialized += onStoreInitialized;
			} 
			else 
			{
				updateProductData ();
			}
			BuyButton.onClick.AddListener (onBuyButton);
			BoostManager.Instance.BoostsUpdated += onBoostsChanged;
		}
		/// <summary>
		/// Keeps both the label and the amount used on a successful purchase in step with the
		/// current boosts.
		/// </summary>
		private void onBoostsChanged()
		{
			dmAmount = WalletManager.Instance.GetDarkMatterPackageAmount (PremiumItem.DarkMatterFactor);
			DarkMatterAmount.text = GameUtil.DoubleToFormatedString (dmAmount,false);
		}
		private void onBuyButton()
		{
			Lifecycle.Instance.switchState (Lifecycle.LifecycleState.Shop);
			LoadingCanvas.Instance.FadeIn (0.2f, null);
			// The result handlers are attached just before the purchase, and whichever of them
			// runs removes both.
			PremiumShopManager.Instance.PurchaseSucceeded += onPurchaseSucceeded;
			PremiumShopManager.Instance.PurchaseFailed += onPurchaseFailed;
			PremiumShopManager.Instance.Purchase (PremiumItem);
		}
		private void onPurchaseFailed(PurchaseFailureReason _purchaseFailureReason)
		{
			Lifecycle.Instance.switchState (Lifecycle.LifecycleState.Level);
			LoadingCanvas.Instance.FadeOut (0.2f, null);
			PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
			PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;
			// The failure screen is pushed on the FX overlay controller, and its close callback
			// pops it off the same controller.
			var config = new PurchaseFailedScreen.Config ();
			config.Reason = _purchaseFailureReason;
			config.CloseCallback = () => {
				ScreenController.UiFxOverlayInstance.PopScreen ();
			};
			ScreenController.UiFxOverlayInstance.PushScreen (PurchaseFailed, config);
		}
		private void onPurchaseSucceeded(PremiumShopItemConfig _premiumShopItemConfig)
		{
			Lifecycle.Instance.switchState (Lifecycle.LifecycleState.Level);
			LoadingCanvas.Instance.FadeOut (0.2f, null);
			PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
			PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;


			var rewardConfig = ShopHelper.Instance.CreateRewardConfig ();
			rewardConfig.SetDarkMatter (dmAmount, () => { });
			ShopHelper.Instance.ShowPremiumPurchasedFX (rewardConfig);
		}
		#endregion
		/// <summary>
		/// When a product exists, the price is shown, the button is enabled and any spinner goes
		/// back to the pool. When none exists, the button stays disabled and the spinner, if any,
		/// stays in place.
		/// </summary>
		private void updateProductData()
		{
			var p = PremiumShopManager.Instance.GetStoreProduct (PremiumItem);
			if (p != null) 
			{
				Price.text = p.metadata.localizedPriceString;
				BuyButton.interactable = true;
				if (loadingSpinner != null)
				{
					PooledObjectManager.Instance.ReleaseObject (loadingSpinner);
					loadingSpinner = null;
				}
			}
			else
			{
				BuyButton.interactable = false;
			}
		}
		private void onStoreInitialized()
		{
			// Removes itself first, so a one-off initialization is handled only once.
			PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;
			updateProductData ();
		}
		private void updateTimer()
		{
			if (promoState != null)
			{
				// For example, an End 90 seconds from now gives 90. Once End has passed, the
				// negative value is passed on as it is.
				var diff = promoState.End.Subtract (System.DateTime.UtcNow);
				Timer.text = GameUtil.DoubleToCountdownString (diff.TotalSeconds);
			}
		}
		public void SetPromotionState(PromotionManager.PromotionState _state)
		{
			promoState = _state;
			promo = PromotionManager.Instance.GetById (promoState.PromotionId);
			updateTimer ();
		}
		private void Update()
		{
			// Refreshes the countdown every frame.
			updateTimer ();
		}
	}

}
