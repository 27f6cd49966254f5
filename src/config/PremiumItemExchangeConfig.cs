/*
 * ItemListEntry is a typed item amount read by PremiumShopItemConfig.GetAmount.
 * PremiumItemExchangeConfig pairs an original shop item with its replacement.
 */
using System;

namespace aldetor.config
{
    [Serializable]
    public class ItemListEntry{
        public aldetor.items.ItemType Type;
        public double Amount;
    }

    [Serializable]
    public class PremiumItemExchangeConfig
    {
        public PremiumShopItemConfig Original;
        public PremiumShopItemConfig Replacement;
    }
}
