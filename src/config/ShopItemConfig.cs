/*
 * Plain data asset for one shop offer: the item sold and its amount, plus the currency and price
 * paid.
 */
using UnityEngine;

using aldetor.debug;
namespace aldetor.config {
	[CreateAssetMenu( menuName="AldeTor/Shop Item" )]
	public class ShopItemConfig : ScriptableObject {
		public enum ShopItemType {
			MedKit,
			IdleCreditHour,
			MissileStorm,
			Diamond
		}

		public ShopItemType ItemType;
		public int ItemAmount;
		public WalletManager.Currency Currency;
		public int CurrencyAmount;
		public string TrackingId;
		public bool IsFreeGift;
	}
}
