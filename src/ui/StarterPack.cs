/*
 * Promotion banner that sells one premium store item, showing its crystal, missile storm and
 * repair kit amounts, a countdown to the promotion end and the store's localized price. Reset
 * fills the texts; if the store isn't initialized yet, it places a pooled spinner on the disabled
 * buy button until StoreInitialized arrives. Pressing buy switches the lifecycle to Shop, fades
 * the loading canvas in and waits for the purchase result. Success or failure then restores the
 * Level state, fades out, removes both result handlers and pushes either the premium reward FX or
 * the failure screen on the overlay controller.
 */
using System;
using aldetor.config;
using aldetor.items;
using aldetor.util;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class StarterPack : MonoBehaviour, IPromotionBannerUI,IPoolingAware
	{
		public PremiumShopItemConfig PremiumItem;

		public IScreen PurchaseFailed;

		public Prefetchable LoadingSpinner;

		public LocalizableText CrystalAmount;
		public LocalizableText MissileStormAmount;
		public LocalizableText RepairKitAmount;
		public Text Timer;  
		public Button BuyButton;
		public Text Price;

		PromotionManager.PromotionState promoState;
		PromotionConfig promo;
		GameObject loadingSpinner;

		public void onObjectReleased(GameObject _releasedObject)
		{
			PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;
			PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
			PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;
			BuyButton.onClick.RemoveAllListeners();
		}
		
		void OnDestroy()
		{
			PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;
			PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
			PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;
		}

		public void Reset()
		{
			CrystalAmount.SetText(GameUtil.DoubleToFormatedString(PremiumItem.Crystals,false));
			MissileStormAmount.SetText(GameUtil.DoubleToFormatedString(PremiumItem.GetAmount(ItemType.MissileStorm),false));
			RepairKitAmount.SetText(GameUtil.DoubleToFormatedString(PremiumItem.GetAmount(ItemType.MedKit),false));
			
			updateTimer();
			
			if(!PremiumShopManager.Instance.IsInitialized)
			{
				// The spinner sits at the button's local origin and is kept so updateProductData
				// can release it once a product is found.
				loadingSpinner = PooledObjectManager.Instance.GetObject(LoadingSpinner);
				loadingSpinner.transform.SetParent(BuyButton.transform,false);
				loadingSpinner.transform.localPosition=Vector3.zero;
				BuyButton.interactable = false;
				
				PremiumShopManager.Instance.StoreInitialized += onStoreInitialized;
			}
			else
			{
				updateProductData();
			}
			
			BuyButton.onClick.AddListener(onBuyButton);
		}
		
		void onBuyButton()
		{
			Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Shop);
			LoadingCanvas.Instance.FadeIn(0.2f, null);
        
			// Subscribed for each purchase and removed by whichever result arrives, so purchases
			// started elsewhere don't reach this banner afterwards.
			PremiumShopManager.Instance.PurchaseSucceeded += onPurchaseSucceeded;
			PremiumShopManager.Instance.PurchaseFailed += onPurchaseFailed;
			PremiumShopManager.Instance.Purchase(PremiumItem);
		}
		
		void onPurchaseFailed(PurchaseFailureReason _purchaseFailureReason)
		{
			Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Level);
			LoadingCanvas.Instance.FadeOut(0.2f, null);
			
			PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
			PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;
			
			PurchaseFailedScreen.Config config = new PurchaseFailedScreen.Config();
			config.Reason = _purchaseFailureReason;
			config.CloseCallback = () => 
				{
					ScreenController.UiFxOverlayInstance.PopScreen();
				};
				
			ScreenController.UiFxOverlayInstance.PushScreen(PurchaseFailed,config);
		}
		
		void onPurchaseSucceeded(PremiumShopItemConfig _premiumShopItemConfig)
		{
			Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Level);
			LoadingCanvas.Instance.FadeOut(0.2f, null);
			
			PremiumShopManager.Instance.PurchaseSucceeded -= onPurchaseSucceeded;
			PremiumShopManager.Instance.PurchaseFailed -= onPurchaseFailed;
			
			PremiumRewardScreen.Config config = ShopHelper.Instance.CreateRewardConfig();
			// The reward config gets the crystals plus any missile storm and med kit entries;
			// other item types in the list are skipped.
			config.SetCrystals(_premiumShopItemConfig.Crystals, () => 
				{
					//item collected
				});

			for (int i = 0; i < _premiumShopItemConfig.Items.Count; i++)
			{
				ItemListEntry entry = _premiumShopItemConfig.Items[i];
				
				switch (entry.Type)
				{
					case ItemType.MissileStorm:
						config.SetMissileStorms(entry.Amount, () => 
							{
								//item collected
							});
						break;
					
					case ItemType.MedKit:
						config.SetReapirKits(entry.Amount, () => 
							{
								//item collected
							});
						break;
				}
			}
			
			ShopHelper.Instance.ShowPremiumPurchasedFX(config);
		}

		void updateProductData()
		{
			Product product = PremiumShopManager.Instance.GetStoreProduct(PremiumItem);
			
			// Without a store product the button stays disabled and any spinner stays in place.
			if(product!=null)
			{
				Price.text=product.metadata.localizedPriceString;
				
				BuyButton.interactable = true;
				
				if(loadingSpinner!=null)
				{
					PooledObjectManager.Instance.ReleaseObject(loadingSpinner);
					loadingSpinner=null;
				}
			}
			else
			{
				BuyButton.interactable = false;
			}
		}
		
		void onStoreInitialized()
		{
			// Unsubscribes itself, so this handler runs at most once per subscription made in
			// Reset.
			PremiumShopManager.Instance.StoreInitialized -= onStoreInitialized;
			updateProductData();
		}

		void updateTimer()
		{
			if (promoState != null)
			{
				// Measured from the current UTC time; until SetPromotionState supplies a state,
				// the timer text is left unchanged.
				TimeSpan remaining = promoState.End.Subtract(DateTime.UtcNow);
				Timer.text = GameUtil.DoubleToCountdownString(remaining.TotalSeconds);
			}
		}
		
		public void SetPromotionState(PromotionManager.PromotionState _state)
		{
			promoState = _state;
			// The promotion is looked up by the state's PromotionId, so the state passed in must
			// not be null.
			promo = PromotionManager.Instance.GetById(promoState.PromotionId);
			updateTimer();
		}
		
		void Update()
		{
			updateTimer();
		}
	}
}
