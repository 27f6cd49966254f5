/*
 * Tracks time-limited shop promotions: which ones are running, how often each has started and when
 * each last ended, and keeps all of that in the save game. The singleton loads the PromotionConfig
 * assets and restores saved state when it is built. CheckActivePromotion stops running promotions
 * whose stop condition holds and whose start condition no longer does, then starts those whose
 * condition holds, one per group. After Initialize, a realtime callback removes expired
 * promotions. Every change is saved and announced through PromotionsUpdated.
 */
using UnityEngine;
using aldetor.config;
using System.Collections.Generic;
using aldetor.savegame;
using System;
using aldetor.ui;

namespace aldetor
{
    public class PromotionManager : ISaveGameDataManager
    {
        private static PromotionManager instance;
        

        /// <summary>
        /// Configs must be loaded here, before restoreState runs, because CheckActivePromotion and
        /// GetById read promotionConfigs.
        /// </summary>
        private PromotionManager()
        {
            promotionConfigs = Resources.LoadAll<PromotionConfig>("Config");

            restoreState();
        }

        /// <summary>
        /// Oldest save format; it has the same fields as SaveData_v02 and differs only in its
        /// version number and base type.
        /// </summary>
        [Serializable]
        public class SaveData_v01 : ISaveGameDataV2
        {
            public List<PromotionState> ActivePromotions = new List<PromotionState>();
            public Dictionary<string, int> PromotionCounts = new Dictionary<string, int>();
            public Dictionary<string, DateTime> PromotionDates = new Dictionary<string, DateTime>();

            public override int Version
            {
                get
                {
                    return 1;
                }
            }

            public static SaveData_v01 Convert(object _obj)
            {
                // Passes null as the converter for older data, since no earlier format exists.
                return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
            }
        }

        [Serializable]
        public class SaveData_v02 : SaveGameDataV3
        {
            public List<PromotionState> ActivePromotions = new List<PromotionState>();
            public Dictionary<string, int> PromotionCounts = new Dictionary<string, int>();
            public Dictionary<string, DateTime> PromotionDates = new Dictionary<string, DateTime>();

            public override int Version
            {
                get
                {
                    return 2;
                }
            }

            /// <summary>
            /// Supplies SaveData_v01.Convert as the step for data saved in the previous version, so
            /// older saves can be read into the current format.
            /// </summary>
            public static SaveData_v02 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);
            }
        }

        public static SaveData_v02 ConvertSaveGame(object _obj)
        {
            return SaveData_v02.Convert(_obj);
        }


        /// <summary>
        /// Runtime state; restoreState replaces all three with the instances read from the save
        /// game.
        /// </summary>
        private List<PromotionState> activePromotions = new List<PromotionState>();
        private Dictionary<string, int> promotionCounts;
        private Dictionary<string, System.DateTime> promotionEndDates;

        /// <summary>
        /// Swaps in the saved collections as they are, so the maps must never be null after a
        /// conversion, or the count and date lookups would fail.
        /// </summary>
        private void restoreState()
        {
            var obj = SaveGameManager.Instance.GetState(this);
            var saveGame = ConvertSaveGame(obj);

            activePromotions = saveGame.ActivePromotions;
            promotionCounts = saveGame.PromotionCounts;
            promotionEndDates = saveGame.PromotionDates;
        }

        private SaveGameDataV3 getSaveGame()
        {
            // Wraps the live collections by reference rather than copying them, so the saved
            // object holds exactly the current state.
            return new SaveData_v02() { ActivePromotions = activePromotions, PromotionCounts = promotionCounts, PromotionDates = promotionEndDates };
        }

        private void saveState()
        {
            var saveGame = getSaveGame();
            SaveGameManager.Instance.StoreSaveGame(this, saveGame, GameContext.Instance.Playtime);
        }

        public bool supportsRefresh()
        {
            return true;
        }

        public void RefreshData()
        {
            restoreState();
        }

        public void SaveData()
        {
            saveState();
        }

        public static PromotionManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PromotionManager();
                }
                return instance;
            }
        }

        [Serializable]
        public class PromotionState
        {
            public string PromotionId;
            public ShopHelper.ShopType ShopType;
            public PromotionGroup PromotionGroup;
            public System.DateTime Started;
            public System.DateTime End;
        }

        public event System.Action PromotionsUpdated;
        private bool initialized = false;

        /// <summary>
        /// Guarded by a flag so repeated calls register the update callback only once; until this
        /// runs, expired promotions are never removed.
        /// </summary>
        public void Initialize()
        {
            if (!initialized)
            {
                initialized = true;
                TimeManager.Instance.AddRealtimeCallback(onUpdate);
            }
        }

        private void onUpdate(float _dt)
        {
            var now = System.DateTime.UtcNow;
            bool updated = false;

            // Walks backwards so RemoveAt does not shift unvisited entries. End is in UTC,
            // matching UtcNow here.
            for (int i = activePromotions.Count - 1; i >= 0; i--)
            {
                // Compare is positive only once now is strictly later than End; end dates are left
                // as they were, since activation already recorded them.
                if (DateTime.Compare(now, activePromotions[i].End) > 0)
                {
                    activePromotions.RemoveAt(i);
                    updated = true;
                }
            }

            if (updated)
            {
                saveState();
                if (PromotionsUpdated != null)
                {
                    PromotionsUpdated();
                }
            }
        }

        /// <summary>
        /// Total number of promotion starts across all ids, for example 2 starts of one promotion
        /// plus 1 of another gives 3.
        /// </summary>
        public int GetPromotionCount()
        {
            int sum = 0;
            foreach (var kvp in promotionCounts)
            {
                sum += kvp.Value;
            }
            return sum;
        }

        public int GetPromotionCount(PromotionConfig _config)
        {
            if (promotionCounts.ContainsKey(_config.Id))
            {
                return promotionCounts[_config.Id];
            }
            return 0;
        }

        /// <summary>
        /// Returns the last end recorded for the promotion: its scheduled end when it started, or
        /// the moment it was stopped early. Returns 1970-01-01 if it has never run.
        /// </summary>
        public System.DateTime GetPromotionTime(PromotionConfig _config)
        {
            if (promotionEndDates.ContainsKey(_config.Id))
            {
                return promotionEndDates[_config.Id];
            }
            return new DateTime(1970, 1, 1);
        }

        /// <summary>
        /// Exposes the live list, so callers see later removals and additions.
        /// </summary>
        public List<PromotionState> ActivePromotions { get { return activePromotions; } }

        private PromotionConfig[] promotionConfigs;

        /// <summary>
        /// Opens a new run lasting Duration seconds, bumps its start count and records the
        /// scheduled end. For example, a Duration of 3600 with a previous count of 2 yields End one
        /// hour after now and a count of 3. Started and End each read the clock separately.
        /// </summary>
        private void activatePromotion(PromotionConfig _promo)
        {
            var state = new PromotionState();
            state.PromotionId = _promo.Id;
            state.PromotionGroup = _promo.Group;
            state.ShopType = _promo.ShopType;
            state.Started = System.DateTime.UtcNow;
            state.End = System.DateTime.UtcNow.AddSeconds(_promo.Duration);
            activePromotions.Add(state);

            if (!promotionCounts.ContainsKey(_promo.Id))
            {
                promotionCounts.Add(_promo.Id, 0);
            }

            promotionCounts[_promo.Id]++;


            if (!promotionEndDates.ContainsKey(_promo.Id))
            {
                promotionEndDates.Add(_promo.Id, state.End);
            }
            else
            {
                promotionEndDates[_promo.Id] = state.End;
            }
        }

        /// <summary>
        /// Removes only the first running entry with this id and records now as its end. If the
        /// promotion is not running, nothing changes, including the date.
        /// </summary>
        private void deactivatePromoe(PromotionConfig _promo)
        {
            int idx = -1;
            for (int i = 0; i < activePromotions.Count; i++)
            {
                if (activePromotions[i].PromotionId == _promo.Id)
                {
                    idx = i;
                    break;
                }
            }

            if (idx >= 0)
            {
                activePromotions.RemoveAt(idx);

                if (promotionEndDates.ContainsKey(_promo.Id))
                {
                    promotionEndDates[_promo.Id] = System.DateTime.UtcNow;
                }
                else
                {
                    promotionEndDates.Add(_promo.Id, System.DateTime.UtcNow);
                }
            }
        }

        public PromotionConfig GetById(string _id)
        {
            if (promotionConfigs != null)
            {
                for (int i = 0; i < promotionConfigs.Length; i++)
                {
                    if (promotionConfigs[i].Id == _id)
                    {
                        return promotionConfigs[i];
                    }
                }
            }
            return null;
        }

        public List<PromotionState> GetByShopType(ShopHelper.ShopType _type)
        {
            List<PromotionState> ret = new List<PromotionState>();
            for (int i = 0; i < activePromotions.Count; i++)
            {
                if (activePromotions[i].ShopType == _type)
                {
                    ret.Add(activePromotions[i]);
                }
            }

            return ret;
        }

        /// <summary>
        /// Runs in two phases over snapshots of the running ids and groups. Stopping first frees a
        /// group, so another promotion in that group can start in the same call. For example, if A
        /// in group X is stopped, B in group X, whose condition holds, starts right away.
        /// </summary>
        public void CheckActivePromotion()
        {
            HashSet<PromotionGroup> promotionGroups = new HashSet<PromotionGroup>();
            HashSet<string> promotionIds = new HashSet<string>();

            for (int i = 0; i < activePromotions.Count; i++)
            {
                if (activePromotions[i].PromotionGroup != PromotionGroup.None)
                {
                    promotionGroups.Add(activePromotions[i].PromotionGroup);
                }
                promotionIds.Add(activePromotions[i].PromotionId);
            }

            bool updated = false;

            for (int i = 0; i < promotionConfigs.Length; i++)
            {
                PromotionConfig pi = promotionConfigs[i];
                // A running promotion stops only when it has a stop condition, that condition
                // holds, and its start condition no longer holds.
                if (promotionIds.Contains(pi.Id) && pi.HasStopCondition && pi.StopCondition.Evaluate(null) && !pi.Condition.Evaluate(null))
                {
                    deactivatePromoe(pi);
                    updated = true;
                }
            }

            // The sets are rebuilt because the stop phase may have removed running entries.
            promotionGroups.Clear();
            promotionIds.Clear();

            for (int i = 0; i < activePromotions.Count; i++)
            {
                if (activePromotions[i].PromotionGroup != PromotionGroup.None)
                {
                    promotionGroups.Add(activePromotions[i].PromotionGroup);
                }
                promotionIds.Add(activePromotions[i].PromotionId);
            }

            for (int i = 0; i < promotionConfigs.Length; i++)
            {
                PromotionConfig pi = promotionConfigs[i];
                // A promotion starts only if its group and its id are both free and its condition
                // holds.
                if (!promotionGroups.Contains(pi.Group) && !promotionIds.Contains(pi.Id) && pi.Condition.Evaluate(null))
                {
                    activatePromotion(pi);
                    // Marking the group as taken keeps a second promotion of the same group from
                    // starting in this pass. The group is added even when it is None, so only one
                    // None-group promotion can start per call.
                    promotionGroups.Add(pi.Group);
                    promotionIds.Add(pi.Id);
                    updated = true;
                }
            }


            if (updated)
            {
                saveState();

                if (PromotionsUpdated != null)
                {
                    PromotionsUpdated();
                }
            }
        }

        public PremiumShopItemConfig IsExchanged(PremiumShopItemConfig _orig)
        {
            // returns the replacement item if it is part 
            // of an exchange promotion. returns the item itself, if no promotion is active

            for (int i = 0; i < activePromotions.Count; i++)
            {
                var active = activePromotions[i];
                var promo = GetById(active.PromotionId);
                // Running promotions are searched in list order and the first exchange entry whose
                // Original matches wins.
                for(int u = 0; u < promo.ExchangedPremiumItems.Count; u++)
                {
                    if(promo.ExchangedPremiumItems[u].Original == _orig)
                    {
                        return promo.ExchangedPremiumItems[u].Replacement;
                    }
                }
            }


            return _orig;
        }
    }
}
