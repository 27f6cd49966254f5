/*
 * Asset for one promotion: group, duration, shop type, banner and notification prefabs, start and
 * optional stop conditions, and the shop items it exchanges.
 */
using UnityEngine;
using aldetor.conditions;
using System.Collections.Generic;

namespace aldetor.config
{
    [CreateAssetMenu(menuName = "AldeTor/Promotion")]
    public class PromotionConfig : ScriptableObject, HasUUID
    {
        [UUID]
        public string Id;
        public PromotionGroup Group;
        public bool HasStopCondition;
        public float Duration;

        public ui.ShopHelper.ShopType ShopType;
        public Prefetchable PromoBanner;
        public Prefetchable Notification;

        /// <summary>
        /// Created inline so new assets start with empty, non-null lists.
        /// </summary>
        public GameConditionList Condition = new GameConditionList();
        public GameConditionList StopCondition = new GameConditionList();
        public List<PremiumItemExchangeConfig> ExchangedPremiumItems = new List<PremiumItemExchangeConfig>();

        public string GetUUID(){
            return Id;
        }
    }
}
