/*
 * One crystal pack row in the premium shop. The price comes from the store product for either the
 * item or the replacement that PromotionManager.IsExchanged returns. When that replacement has an
 * Original, the new and old prices show together in the discount group. Clicking raises
 * PurchaseClicked with the replacement config, so the listener buys whatever the promotion
 * currently maps the item to. Reset subscribes to store initialization, promotion updates and the
 * button, and onObjectReleased removes them.
 */
using UnityEngine;
using aldetor.config;
using UnityEngine.UI;
using System;
using aldetor.util;

namespace aldetor.ui
{
	public class PremiumShopEntryUI : MonoBehaviour, IPoolingAware 
	{
		public Prefetchable LoadingSpinner;

		public event Action<PremiumShopItemConfig> PurchaseClicked;

		public PremiumShopItemConfig PremiumShopItem;

		public Button PurchaseButton;
		public Text CrytsalLabel;
		public Text PriceLabel;
		public GameObject DiscountGroup;
		public Text DiscountNewPrice;
		public Text DiscountOldPrice;

		private GameObject loadingSpinner;

		#region IPoolingAware implementation

		public void onObjectReleased (GameObject _releasedObject)
		{
			PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;
			PurchaseButton.onClick.RemoveAllListeners ();
			PromotionManager.Instance.PromotionsUpdated -= onPromotionsUpdated;
		}
		private void OnDestroy()
		{
			PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;
			PromotionManager.Instance.PromotionsUpdated -= onPromotionsUpdated;
		}

		public void Reset ()
		{
			// The crystal label uses the base item even when a promotion swaps the product.
			CrytsalLabel.text = PremiumShopItem.Crystals.ToString ();

			if (!PremiumShopManager.Instance.IsInitialized)
			{
				
				loadingSpinner = PooledObjectManager.Instance.GetObject (LoadingSpinner);
				loadingSpinner.transform.SetParent (PurchaseButton.transform, false);
				loadingSpinner.transform.localPosition = Vector3.zero;

				PurchaseButton.interactable = false;
				PremiumShopManager.Instance.StoreInitialized += onStoreInitialized;
			} 
			else 
			{
				updateProductData ();
			}
			PurchaseButton.onClick.AddListener (onPurchaseButton);
			PromotionManager.Instance.PromotionsUpdated += onPromotionsUpdated;
		}

		private void onPromotionsUpdated()
		{
			// Promotion changes redraw the price, switching between the plain and discount
			// layouts.
			updateProductData ();
		}

		private void onPurchaseButton()
		{
			if (PurchaseClicked != null)
			{
				// Looked up again at click time, so a promotion that started or ended since the
				// last refresh still applies.
				var psic = PromotionManager.Instance.IsExchanged (PremiumShopItem);
				PurchaseClicked (psic);
			}
		}
		private void updateProductData()
		{
			var psic = PromotionManager.Instance.IsExchanged (PremiumShopItem);
			// The product is looked up for the replacement config, not the base item.
			var p = PremiumShopManager.Instance.GetStoreProduct (psic);
			if (p != null) 
			{
				if (psic.Original != null)
				{
					DiscountNewPrice.text = p.metadata.localizedPriceString;
					// The old price is read from the base item's own store product.
					var p2 = PremiumShopManager.Instance.GetStoreProduct (PremiumShopItem);
					DiscountOldPrice.text = p2.metadata.localizedPriceString;
					DiscountGroup.SetActive (true);
					PriceLabel.gameObject.SetActive (false);
				}
				else
				{
					PriceLabel.text = p.metadata.localizedPriceString;
					DiscountGroup.SetActive (false);
					PriceLabel.gameObject.SetActive (true);
				}
				// Any available product enables the button and returns the spinner to the pool.
				// With none, the button stays disabled and the spinner stays.
				PurchaseButton.interactable = true;
				if (loadingSpinner != null)
				{
					PooledObjectManager.Instance.ReleaseObject (loadingSpinner);
					loadingSpinner = null;
				}
			}
			else
			{
				PurchaseButton.interactable = false;
			}
		}
		private void onStoreInitialized()
		{
			// Removes itself first, so initialization is handled only once.
			PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;
			updateProductData ();
		}
		#endregion
	}

}
