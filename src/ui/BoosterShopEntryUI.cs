/*
 * Drives one booster shop tile, showing the item amount and price from its ShopItemConfig. On tap
 * it checks the wallet, asks for confirmation and then performs the purchase. Reset refreshes the
 * labels and attaches the buy handler when the pooled tile is reused, and onObjectReleased
 * detaches it. processPurchase charges the currency and grants the goods for the item type. It
 * then records statistics and tracking, plays the reward effect and saves the wallet.
 */
#region Using Statements

using UnityEngine;
using UnityEngine.UI;
using aldetor.config;
using aldetor.items;
using aldetor.statistics;
using aldetor.tracking;
using aldetor.util;

#endregion

namespace aldetor.ui
{
	public class BoosterShopEntryUI : MonoBehaviour, IPoolingAware
	{
		public ShopItemConfig	ShopItem;

		public Button			Button;
		public LocalizableText	ItemAmount;
		public Text				Price;

		#region IPoolingAware implementation
		
		public void onObjectReleased( GameObject _releasedObject )
		{
			Button.onClick.RemoveAllListeners();
		}
		
		public void Reset()
		{
			updateData();
			Button.onClick.AddListener( onBuyButton );
		}
		
		#endregion

		private void onBuyButton()
		{
			// This balance check only decides whether a confirmation dialog opens; the actual
			// charge happens in processPurchase after the player confirms.
			if( WalletManager.Instance.GetCurrency( ShopItem.Currency ) >= ShopItem.CurrencyAmount )
			{
				if( ShopItem.ItemType == ShopItemConfig.ShopItemType.IdleCreditHour )
				{
					// ItemAmount counts hours for this item type. For example, 2 gives 7200
					// seconds, and the idle credits for that span are scaled by the credits boost
					// to get the amount shown.
					double seconds = 60 * 60 * ShopItem.ItemAmount;
					double finalCredits = (GameUtil.CalculateIdleCredits( seconds ) * BoostManager.Instance.GetBoostedValue(BoostQueryType.CreditsDropLevel));
					ShopHelper.Instance.ShowCreditsConfirm( finalCredits, ShopItem.CurrencyAmount, ( bool _result ) =>
					{
						if( _result )
						{
							processPurchase();
						}
					} );
				}
				if( ShopItem.ItemType == ShopItemConfig.ShopItemType.MedKit )
				{
					ItemConfig repairItem = ItemManager.Instance.GetConfigByType(ItemType.MedKit);
					ShopHelper.Instance.ShowItemConfirm(repairItem.Name.LocalizedText, repairItem.Image, ShopItem.ItemAmount, ShopItem.CurrencyAmount, ( bool _result ) =>
					{
						if( _result )
						{
							processPurchase();
						}
					} );
				}
				if( ShopItem.ItemType == ShopItemConfig.ShopItemType.MissileStorm )
				{
					ItemConfig missileStormItem = ItemManager.Instance.GetConfigByType(ItemType.MissileStorm);
					ShopHelper.Instance.ShowItemConfirm(missileStormItem.Name.LocalizedText, missileStormItem.Image, ShopItem.ItemAmount, ShopItem.CurrencyAmount, ( bool _result ) =>
					{
						if( _result )
						{
							processPurchase();
						}
					} );
				}
			}
			else
			{
				// Passes the shortfall: a price of 50 with 30 in the wallet shows 20.
				ShopHelper.Instance.ShowNotEnoughCrystalls( ShopItem.CurrencyAmount - WalletManager.Instance.GetCurrency( ShopItem.Currency ) );
			}
		}

		private void processPurchase()
		{
			// UseCurrency is checked again because the balance may have changed while the dialog
			// was open; if it fails, nothing is granted, tracked or saved.
			if( WalletManager.Instance.UseCurrency( ShopItem.Currency, ShopItem.CurrencyAmount ) )
			{
				ShopStatistics.Instance.AddPurchase( ShopItem.TrackingId );

				PremiumRewardScreen.Config rewardConfig = ShopHelper.Instance.CreateRewardConfig();
				if( ShopItem.ItemType == ShopItemConfig.ShopItemType.MedKit )
				{
					WalletManager.Instance.AddMedKit( ShopItem.ItemAmount, true );
					rewardConfig.SetReapirKits( ShopItem.ItemAmount, () =>
					{
					} );
				}
				if( ShopItem.ItemType == ShopItemConfig.ShopItemType.MissileStorm )
				{
					WalletManager.Instance.AddMissileStorm( ShopItem.ItemAmount, true );
					rewardConfig.SetMissileStorms( ShopItem.ItemAmount, () =>
					{
					} );
				}
				if( ShopItem.ItemType == ShopItemConfig.ShopItemType.IdleCreditHour )
				{	
					// Recomputed at purchase time rather than reused from the confirmation, so the
					// credits granted reflect boosts and progress at this moment.
					double seconds = 60 * 60 * ShopItem.ItemAmount;
					double finalCredits = (GameUtil.CalculateIdleCredits( seconds ) * BoostManager.Instance.GetBoostedValue(BoostQueryType.CreditsDropLevel));
					WalletManager.Instance.AddCredits( finalCredits, true );
					
					rewardConfig.SetCredits( finalCredits, () => {} );
				}
				TrackingUtility.TrackCurrencySpent( "shop", ShopItem.TrackingId, ShopItem.Currency.ToString(), ShopItem.CurrencyAmount );
				
				ShopHelper.Instance.ShowPremiumPurchasedFX( rewardConfig, null );
				
				// Saved after both the charge and the grant have been applied to the wallet.
				WalletManager.Instance.SaveState();
			}
		}

		private void updateData()
		{
			// The amount label is optional on a tile; Unity's implicit bool check on the component
			// skips it when unassigned, while Price is always written.
			if( ItemAmount )
			{
				ItemAmount.SetText( ShopItem.ItemAmount );
			}

			Price.text = GameUtil.DoubleToFormatedString( ShopItem.CurrencyAmount );
		}
	}
}
