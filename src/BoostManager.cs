/*
 * Keeps the game's boost totals in one lazily created singleton and answers value queries by
 * category. Permanent boost levels and the shop offer list go through SaveGameManager: the
 * constructor loads config assets, restores the newest save format and registers a suspend
 * callback, and each permanent boost change is saved at once. Temporary additive and
 * multiplicative boosts are held in memory and are not part of the save data. A static table maps
 * each BoostQueryType to the BoostTypes that feed it, and every change to boosts raises
 * BoostsUpdated so listeners can re-read values.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using aldetor.config;
using aldetor.savegame;
using aldetor.tracking;
//----------------------------------------------
namespace aldetor
{
    /// <summary>
    /// Handles global boost system
    /// </summary>
    public class BoostManager : ISaveGameDataManager
    {
        /// <summary>
        /// Created on first access of Instance; the constructor is private, so that getter is the
        /// only way one is built.
        /// </summary>
        static BoostManager instance;
        public static BoostManager Instance
        {
            get
            {
                // Lazy creation means the first access pays for loading config assets and
                // restoring save data.
                if (instance == null)
                {
                    instance = new BoostManager();
                }

                return instance;
            }
        }
        //----------------------------------------------------------------------
        public event Action BoostsUpdated;
        //----------------------------------------------------------------------
        private static readonly Dictionary<BoostQueryType, HashSet<BoostType>> lookup = new Dictionary<BoostQueryType,HashSet<BoostType>>{
            {BoostQueryType.CreditsDropLevel, new HashSet<BoostType>{BoostType.CreditsDropInc}},
            {BoostQueryType.AbilityValue, new HashSet<BoostType>{BoostType.AbilityValueInc}},
            {BoostQueryType.LaserDamage, new HashSet<BoostType>{BoostType.AbilityValueInc}},
            {BoostQueryType.CreditsDrop, new HashSet<BoostType>{BoostType.CreditsDropInc}},
            {BoostQueryType.DarkMatter, new HashSet<BoostType>{BoostType.DarkMatterDropInc}},
            {BoostQueryType.Hull, new HashSet<BoostType>{BoostType.HullInc}},
            {BoostQueryType.BombDamage, new HashSet<BoostType>{BoostType.AbilityValueInc}},
            {BoostQueryType.MachineGunDamage, new HashSet<BoostType>{BoostType.MachineGunDamageInc,BoostType.WeaponDamageInc}},
            {BoostQueryType.MachineGunSpeed, new HashSet<BoostType>{BoostType.MachineGunSpeedInc}},
            {BoostQueryType.MissileDamage, new HashSet<BoostType>{BoostType.MissileDamageInc,BoostType.WeaponDamageInc}},
            {BoostQueryType.Shield, new HashSet<BoostType>{BoostType.AbilityValueInc}}
        };

        //----------------------------------------------------------------------

        Dictionary<BoostType, int> permanentBoosts = new Dictionary<BoostType, int>();

        /// <summary>
        /// Additive temporary boosts per type: Value is the running sum of added amounts and Count
        /// is adds minus removes.
        /// </summary>
        Dictionary<BoostType, BoostEntry> temporaryBoosts = new Dictionary<BoostType, BoostEntry>();
        /// <summary>
        /// Same bookkeeping for multiplicative temporary boosts, whose values are added onto a base
        /// of 1 in GetTemporaryBoostMultiplicator.
        /// </summary>
        Dictionary<BoostType, BoostEntry> temporaryMultiplicatorBoosts = new Dictionary<BoostType, BoostEntry>();

        /// <summary>
        /// Current shop offers in display order; persisted, topped up to six by GetShopList and
        /// replaced slot by slot on purchase.
        /// </summary>
        private List<PermanentBoostShopEntry> shopEntries = new List<PermanentBoostShopEntry>();

        /// <summary>
        /// When several assets share a type, only the first one loaded is kept.
        /// </summary>
        Dictionary<BoostType, BoostDefinitionConfig> boostDefinitions = new Dictionary<BoostType, BoostDefinitionConfig>();

        /// <summary>
        /// Searched linearly by type, and used as the candidate pool for shop rolls.
        /// </summary>
        private PermanentBoostConfig[] permanentBoostDefinitions;

        //----------------------------------------------------------------------

        [Serializable]
        public class BoostEntry
        {
            /// <summary>
            /// Sum of all amounts added minus those removed for this type.
            /// </summary>
            public double Value;
            public int Count;
        }

        //----------------------------------------------------------------------

        private BoostManager()
        {
            // Config assets are read once here; later lookups use the cached arrays and
            // dictionary.
            permanentBoostDefinitions = Resources.LoadAll<PermanentBoostConfig>("Config");
            BoostDefinitionConfig[] bDefinitions = Resources.LoadAll<BoostDefinitionConfig>("Config");

            for (int i = 0; i < bDefinitions.Length; i++)
            {
                // Duplicate types are skipped instead of letting Dictionary.Add throw.
                if (!boostDefinitions.ContainsKey(bDefinitions[i].Type))
                {
                    boostDefinitions.Add(bDefinitions[i].Type, bDefinitions[i]);
                }
            }

            // Replaces the empty default collections with the saved permanent levels and shop
            // list.
            restoreState();

            // Registers saveState so permanent levels and the shop list are written whenever
            // SaveGameManager suspends.
            SaveGameManager.Instance.AddSuspendCallback(saveState);
        }
        //----------------------------------------------------------------------
        // SaveGame v1
        //----------------------------------------------------------------------

        [Serializable]
        public class SaveData_v01 : ISaveGameData
        {
            public override int Version { get { return 1; } }

            /// <summary>
            /// In v1 both permanent and non-permanent boosts are stored as BoostEntry values.
            /// </summary>
            public Dictionary<BoostType, BoostEntry> NonPermanentBoosts = new Dictionary<BoostType, BoostEntry>();
            public Dictionary<BoostType, BoostEntry> PermanentBoosts = new Dictionary<BoostType, BoostEntry>();

            public static SaveData_v01 Convert(object _obj)
            {
                // The first version is given no earlier converter.
                return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj);
            }
        }
        //----------------------------------------------------------------------
        // SaveGame v2
        //----------------------------------------------------------------------

        [Serializable]
        public class SaveData_v02 : ISaveGameData
        {
            public override int Version { get { return 2; } }

            public Dictionary<BoostType, BoostEntry> NonPermanentBoosts = new Dictionary<BoostType, BoostEntry>();
            public Dictionary<BoostType, BoostEntry> PermanentBoosts = new Dictionary<BoostType, BoostEntry>();
            /// <summary>
            /// v2 adds the shop offer list.
            /// </summary>
            public List<PermanentBoostShopEntry> ShopList = new List<PermanentBoostShopEntry>();


            public static SaveData_v02 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);
            }
        }
        //----------------------------------------------------------------------
        // SaveGame v3
        //----------------------------------------------------------------------

        [Serializable]
        public class SaveData_v03 : ISaveGameData
        {
            public override int Version { get { return 3; } }

            public Dictionary<BoostType, BoostEntry> NonPermanentBoosts = new Dictionary<BoostType, BoostEntry>();
            /// <summary>
            /// v3 stores permanent boosts as plain level counts instead of BoostEntry.
            /// </summary>
            public Dictionary<BoostType, int> PermanentBoosts = new Dictionary<BoostType, int>();
            public List<PermanentBoostShopEntry> ShopList = new List<PermanentBoostShopEntry>();


            public static SaveData_v03 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v03>(_obj, SaveData_v02.Convert);
            }
        }
        //----------------------------------------------------------------------
        // SaveGame v4
        //----------------------------------------------------------------------

        [Serializable]
        public class SaveData_v04 : ISaveGameDataV2
        {
            public override int Version { get { return 4; } }

            /// <summary>
            /// v4 no longer has a NonPermanentBoosts field, so temporary boosts are not stored.
            /// </summary>
            public Dictionary<BoostType, int> PermanentBoosts = new Dictionary<BoostType, int>();
            public List<PermanentBoostShopEntry> ShopList = new List<PermanentBoostShopEntry>();


            public static SaveData_v04 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v04>(_obj, SaveData_v03.Convert);
            }
        }
        //----------------------------------------------------------------------
        // SaveGame v5
        //----------------------------------------------------------------------

        [Serializable]
        public class SaveData_v05 : SaveGameDataV3
        {
            /// <summary>
            /// v5 keeps the v4 fields but derives from SaveGameDataV3, the type that GetState and
            /// StoreSaveGame use here.
            /// </summary>
            public override int Version { get { return 5; } }

            public Dictionary<BoostType, int> PermanentBoosts = new Dictionary<BoostType, int>();
            public List<PermanentBoostShopEntry> ShopList = new List<PermanentBoostShopEntry>();


            public static SaveData_v05 Convert(object _obj)
            {
                // Each Convert passes the previous version's Convert to SaveGameUtil, so the
                // converters form a chain from v1 up to v5.
                return SaveGameUtil.ConvertSaveGame<SaveData_v05>(_obj, SaveData_v04.Convert);
            }
        }

        //----------------------------------------------------------------------

        public static SaveData_v05 ConvertSaveGame(object _obj)
        {
            // Every stored format is routed through the v5 converter chain before use.
            return SaveData_v05.Convert(_obj);
        }
        //----------------------------------------------------------------------

        private SaveGameDataV3 getSaveGame()
        {

            // The snapshot holds the live dictionary and list references rather than copies.
            return new SaveData_v05
            {
                PermanentBoosts = permanentBoosts,
                ShopList = shopEntries
            };
        }

        private void saveState()
        {
            SaveGameDataV3 data = getSaveGame();
            // Stored together with the current playtime from GameContext.
            SaveGameManager.Instance.StoreSaveGame(this, data, GameContext.Instance.Playtime);
        }
        //----------------------------------------------------------------------

        public bool supportsRefresh()
        {
            // Returns true, declaring refresh support; RefreshData reloads permanent levels and
            // the shop list from saved state.
            return true;
        }

        public void RefreshData()
        {
            // Permanent changes that were not stored are lost; temporary boosts are left as they
            // are.
            restoreState();
        }
        //----------------------------------------------------------------------
        public void SaveData()
        {
            saveState();
        }

        public void restoreState()
        {
            SaveGameDataV3 raw = SaveGameManager.Instance.GetState(this);
            SaveData_v05 sgd = ConvertSaveGame(raw);
            // Both collections are replaced wholesale by the converted data instead of being
            // merged.
            permanentBoosts = sgd.PermanentBoosts;
            shopEntries = sgd.ShopList;
        }

        //----------------------------------------------------------------------
        //----------------------------------------------------------------------
        //----------------------------------------------------------------------
        //----------------------------------------------------------------------

        public void AddPermanentBoost(BoostType _type, int _count)
        {
            // A missing type starts at 0 so that the += below works; a negative count lowers the
            // level.
            if (!permanentBoosts.ContainsKey(_type))
            {
                permanentBoosts.Add(_type, 0);
            }

            permanentBoosts[_type] += _count;
            // Saved straight away, before listeners are notified.
            saveState();

            signalUpdatedBoosts();
        }

        /// <summary>
        /// Returns the larger of the owned level and the highest CountingNumber offered in the shop
        /// for that type; with level 2 owned and a level 3 offer listed, it returns 3, so the next
        /// roll for that type offers level 4.
        /// </summary>
        public int GetPermanentBoostCount(BoostType _type)
        {
            int count = 0;
            if (permanentBoosts.ContainsKey(_type))
            {
                count = permanentBoosts[_type];
            }
            for (int i = 0; i < shopEntries.Count; i++)
            {
                PermanentBoostShopEntry entry = shopEntries[i];
                // Shop slots can hold null, because GetRandomPermanentBoost returns null when no
                // boost qualifies.
                if (entry != null && entry.Type == _type && entry.CountingNumber > count)
                {
                    count = entry.CountingNumber;
                }
            }
            return count;
        }

        /// <summary>
        /// A type at level n contributes CalculateValue(1) through CalculateValue(n); for
        /// MachineGunDamage with MachineGunDamageInc at level 2 and WeaponDamageInc at level 1, the
        /// sum is two values from the first config plus one from the second.
        /// </summary>
        public double GetPermanentBoostValue(BoostQueryType _query)
        {
            double val = 0.0;
            foreach (var item in permanentBoosts)
            {
                if (matchesQuery(_query, item.Key))
                {
                    PermanentBoostConfig config = GetPermanentBoostConfigByType(item.Key);
                    // Starting at 1 means a level of 0 or less contributes nothing.
                    for (int i = 1; i <= item.Value; i++)
                    {
                        val += config.Value.CalculateValue(i);
                    }
                }
            }

            return val;
        }

        //----------------------------------------------------------------------

        public void AddTemporaryBoost(BoostType _type, double _val)
        {
            if (!temporaryBoosts.ContainsKey(_type))
            {
                // A missing type starts at zero value and zero count.
                temporaryBoosts.Add(_type, new BoostEntry() { Value=0, Count=0 });
            }

            // Adding 0.2 twice gives Value 0.4 and Count 2; RemoveTemporaryBoost with the same
            // amount undoes one add.
            temporaryBoosts[_type].Value += _val;
            temporaryBoosts[_type].Count++;

            signalUpdatedBoosts();
        }
        //----------------------------------------------------------------------
        public void RemoveTemporaryBoost(BoostType _type, double _val)
        {
            // Unknown types are ignored and raise no event; an entry stays in the table even when
            // its Count reaches zero.
            if (temporaryBoosts.ContainsKey(_type))
            {
                temporaryBoosts[_type].Value -= _val;
                temporaryBoosts[_type].Count--;

                signalUpdatedBoosts();
            }
        }
        //----------------------------------------------------------------------
        public double GetTemporaryBoostValue(BoostQueryType _query)
        {
            // Sums the Value of every additive temporary boost that feeds the query; 0 when none
            // match.
            double val = 0.0;
            foreach (var item in temporaryBoosts)
            {
                if (matchesQuery(_query, item.Key))
                {
                    val += item.Value.Value;
                }
            }

            return val;
        }
        //----------------------------------------------------------------------
        public void AddTemporaryMultiplicatorBoost(BoostType _type, double _val)
        {
            if (!temporaryMultiplicatorBoosts.ContainsKey(_type))
            {
                temporaryMultiplicatorBoosts.Add(_type, new BoostEntry() { Value = 0, Count = 0 });
            }

            temporaryMultiplicatorBoosts[_type].Value += _val;
            temporaryMultiplicatorBoosts[_type].Count++;

            signalUpdatedBoosts();
        }
        //----------------------------------------------------------------------
        public void RemoveTemporaryMultiplicatorBoost(BoostType _type, double _val)
        {
            if (temporaryMultiplicatorBoosts.ContainsKey(_type))
            {
                temporaryMultiplicatorBoosts[_type].Value -= _val;
                temporaryMultiplicatorBoosts[_type].Count--;

                signalUpdatedBoosts();
            }
        }
        //----------------------------------------------------------------------
        public double GetTemporaryBoostMultiplicator(BoostQueryType _query)
        {
            // Starts at 1 and adds values, so multiplier boosts of 0.5 and 0.25 give 1.75, not a
            // product.
            double val = 1.0;
            foreach (var item in temporaryMultiplicatorBoosts)
            {
                if (matchesQuery(_query, item.Key))
                {
                    val += item.Value.Value;
                }
            }

            return val;
        }
        //----------------------------------------------------------------------

        public bool HasTemporaryBoost(BoostQueryType _queryType)
        {
            // True when any matching entry in either table has a Count above zero; Value is not
            // checked.
            foreach (var item in temporaryBoosts)
            {
                if (matchesQuery(_queryType, item.Key))
                {
                    if(item.Value.Count > 0)
                        return true;
                }
            }

            foreach (var item in temporaryMultiplicatorBoosts)
            {
                if (matchesQuery(_queryType, item.Key))
                {
                    if (item.Value.Count > 0)
                        return true;
                }
            }

            return false;
        }
        //----------------------------------------------------------------------
        public void ResetTemporaryBoosts()
        {
            // Clears both temporary tables without saving; permanent boosts are untouched.
            temporaryBoosts.Clear();
            temporaryMultiplicatorBoosts.Clear();

            signalUpdatedBoosts();
        }

        //----------------------------------------------------------------------

        private bool matchesQuery(BoostQueryType _query, BoostType _type)
        {
            // Query types missing from the lookup table match nothing, so their values stay at 0,
            // or 1 for the multiplier.
            return lookup.ContainsKey(_query) && lookup[_query].Contains(_type);
        }

        private void signalUpdatedBoosts()
        {
            // Skips the call when nothing is subscribed.
            if(BoostsUpdated != null)
            {
                BoostsUpdated();
            }
        }

        /// <summary>
        /// Linear search over the loaded configs; null when no config has this type.
        /// </summary>
        public PermanentBoostConfig GetPermanentBoostConfigByType(BoostType _type)
        {
            for (int i = 0; i < permanentBoostDefinitions.Length; i++)
            {
                if (permanentBoostDefinitions[i].Type == _type)
                {
                    return permanentBoostDefinitions[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Applies permanent boosts only: with origin 100 and a boost value of 0.3, an additive
        /// query gives 100.3 and any other gives 130.
        /// </summary>
        public double CalculatePermanentBoosts(double _origin, BoostQueryType _query)
        {
            double boostVal = GetPermanentBoostValue(_query);
            if (_query.isAdditive())
            {
                return _origin + boostVal;
            }
            else
            {
                return _origin * (1 + boostVal);
            }
        }

        /// <summary>
        /// Returns the boost factor or sum, not a boosted origin: for a non-additive query with
        /// permanent 0.2, temporary 0.1 and multiplier 1.5, the result is (1 + 0.2 + 0.1) × 1.5 =
        /// 1.95, or 1.2 with _permanentOnly.
        /// </summary>
        public double GetBoostedValue(BoostQueryType _queryType, bool _permanentOnly = false) {
            if (_queryType.isAdditive()) {
                double boost = 0;
                boost += GetPermanentBoostValue(_queryType);

                if (!_permanentOnly) {
                    boost += GetTemporaryBoostValue(_queryType);
                }

                return boost;
            } else {
                double boost = 1;

                boost += GetPermanentBoostValue(_queryType);

                if (!_permanentOnly) {
                    boost += GetTemporaryBoostValue(_queryType);
                    boost *= GetTemporaryBoostMultiplicator(_queryType);
                }

                return boost;
            }
        }

        public BoostDefinitionConfig GetBoostDefinitionByType(BoostType _type)
        {
            // Null when no definition asset was loaded for the type.
            if (boostDefinitions.ContainsKey(_type))
            {
                return boostDefinitions[_type];
            }

            return null;
        }

        public List<PermanentBoostShopEntry> GetShopList()
        {
            // Fills the list up to six offers; a null roll is still added and counts toward the
            // six.
            while (shopEntries.Count < 6)
            {
                PermanentBoostShopEntry newOne = GetRandomPermanentBoost();
                shopEntries.Add(newOne);
            }

            // The live list is returned, so caller changes also change what saveState writes.
            return shopEntries;
        }

        public PermanentBoostShopEntry OnPremanentBoostBought(int _idx) {
            // RemoveAt throws for an index outside the list; this method neither raises the boost
            // level nor saves.
            shopEntries.RemoveAt(_idx);

            // Rolled after the removal, so the bought offer's CountingNumber no longer feeds
            // GetPermanentBoostCount; only the owned level and the other slots do.
            PermanentBoostShopEntry newOne = GetRandomPermanentBoost();
            shopEntries.Insert(_idx, newOne);

            return newOne;
        }

        /// <summary>
        /// Only definitions whose Conditions pass are candidates, each offered at its next level.
        /// One is picked at random, weighted by Chance, or null when nothing qualifies.
        /// </summary>
        public PermanentBoostShopEntry GetRandomPermanentBoost() {
            List<PermanentBoostConfig> evalPermanentBoosts = new List<PermanentBoostConfig>();
            float cumulativeChance = 0;
            if (permanentBoostDefinitions != null) {
                for (int i = 0; i < permanentBoostDefinitions.Length; i++) {
                    PermanentBoostConfig item = permanentBoostDefinitions[i];
                    // Conditions are evaluated with a null argument.
                    if (item.Conditions.Evaluate(null)) {
                        evalPermanentBoosts.Add(item);
                        cumulativeChance += item.Chance;
                    }
                }
            }

            List<PermanentBoostShopEntry> possibleShopEntries = new List<PermanentBoostShopEntry>();
            for (int i = 0; i < evalPermanentBoosts.Count; i++) {
                PermanentBoostConfig definition = evalPermanentBoosts[i];
                PermanentBoostShopEntry newEntry = new PermanentBoostShopEntry();
                newEntry.Type = definition.Type;

                // One above the higher of the owned level and any level already offered.
                int nextCount = GetPermanentBoostCount(newEntry.Type) + 1;
                newEntry.CountingNumber = nextCount;

                possibleShopEntries.Add(newEntry);
            }

            if (possibleShopEntries.Count > 0) {
                // With chances 1 and 3 the total is 4; a roll of 2.5 drops to 1.5 after the first
                // and to -1.5 after the second, which selects the second.
                float roll = UnityEngine.Random.Range(0f, cumulativeChance);
                for (int i = 0; i < evalPermanentBoosts.Count; i++) {
                    roll -= evalPermanentBoosts[i].Chance;
                    if (roll < 0) {
                        return possibleShopEntries[i];
                    }
                }
                // Reached when the roll never drops below zero, for example a roll exactly equal
                // to the total.
                return possibleShopEntries[possibleShopEntries.Count - 1];
            }

            return null;
        }

        /// <summary>
        /// Builds one tracking entry per type in permanentBoosts, including types whose level is
        /// zero.
        /// </summary>
        public List<PermanantBoostEntry> GetPermanantBoostTrackingData() {
            List<PermanantBoostEntry> entries = new List<PermanantBoostEntry>();
            foreach (var item in permanentBoosts) {
                entries.Add(new PermanantBoostEntry {
                    type = item.Key,
                    level = item.Value
                });
            }

            return entries;
        }

        public void SaveState() {
            // Public entry to the same save path used by the suspend callback.
            saveState();
        }
    }
}
