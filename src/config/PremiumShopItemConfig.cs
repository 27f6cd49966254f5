/*
 * Asset for one premium shop item: store ids, crystals, dark matter settings and a list of item
 * amounts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.config
{
    [CreateAssetMenu(menuName = "AldeTor/Premium Shop Item")]
    public class PremiumShopItemConfig : ScriptableObject
    {
        public string Id;
        public string GooleId;
        public string AppleId;
        public PremiumShopItemConfig Original;

        public double Crystals;
        public bool DarkMatterPackage;
        public double DarkMatterFactor;
        public List<ItemListEntry> Items = new List<ItemListEntry>();

        public double GetAmount(aldetor.items.ItemType _type){
            // Returns the Amount of the first entry with the given type, so later duplicates are
            // ignored. Returns 0.0 when no entry matches.
            for (int i = 0; i < Items.Count; ++i) {
                if (Items [i].Type == _type) {
                    return Items [i].Amount;
                }
            }
            return 0.0;
        }

    }
}
