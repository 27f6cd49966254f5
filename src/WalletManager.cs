/*
 * Keeps the player's currencies (credits, diamonds, dark matter and collected dark matter) and
 * consumables (med kits, missile storms) in one lazily created instance, along with premium
 * purchase history, the free gift cooldown and today's dark matter offer purchases. Use methods
 * deduct only when enough is held, and most Add and Use methods raise events for listeners. State
 * is loaded from SaveGameManager when the instance is built and written back through the autosave
 * and suspend callbacks, MarkPremiumPurchase and the public save methods, always as SaveData_v08.
 * Rewards can be queued as transactions that are saved with the rest of the state until they are
 * processed.
 */
using System;
using System.Collections.Generic;

using aldetor.balancing;
using aldetor.config;
using aldetor.items;
using aldetor.savegame;
using aldetor.tracking;
using aldetor.util;

namespace aldetor
{
    /// <summary>
    /// Passes itself to SaveGameManager.GetState and StoreSaveGame as the manager that owns this
    /// save data.
    /// </summary>
    public class WalletManager : ISaveGameDataManager
    {
        // Singleton

        private static WalletManager instance;

        /// <summary>
        /// The first access runs the private constructor, which reads the saved wallet and
        /// registers save callbacks, so callers get restored balances from the start.
        /// </summary>
        public static WalletManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new WalletManager();
                }

                return instance;
            }
        }

        // Credits

        public event Action<double> CreditsIncreased;
        public event Action CreditsDecreased;

        /// <summary>
        /// Balances are kept in SecureDouble wrappers and read through Value; every change goes
        /// through Add or SetValue.
        /// </summary>
        private SecureDouble credits = new SecureDouble();
        public double Credits
        {
            get { return credits.Value; }
        }

        /// <summary>
        /// withEvent is false when ProcessAllPendingTransactions applies leftover transactions, so
        /// those grants change the balance without notifying listeners.
        /// </summary>
        public void AddCredits(double _amount, bool withEvent = true)
        {
            credits.Add(_amount);
            if (withEvent)
            {
                if (CreditsIncreased != null)
                {
                    CreditsIncreased(_amount);
                }
            }
        }

        /// <summary>
        /// Deducts only when the balance covers the amount; for example, a balance of 50 and an
        /// amount of 60 returns false and leaves 50 untouched. CreditsDecreased fires after the
        /// deduction, so handlers read the new balance.
        /// </summary>
        public bool UseCredits(double _amount)
        {
            if (credits.Value >= _amount)
            {
                credits.Add(-_amount);
                if (CreditsDecreased != null)
                {
                    CreditsDecreased();
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the balance straight to zero without raising CreditsDecreased.
        /// </summary>
        public void ClearCredits()
        {
            credits.SetValue(0);
        }

        // Diamonds

        public event Action<double> DiamondsIncreased;
        public event Action DiamondsDecreased;

        private SecureDouble diamonds = new SecureDouble();
        public double Diamonds
        {
            get { return diamonds.Value; }
        }

        public void AddDiamonds(double _amount, bool _withEvent = true)
        {
            diamonds.Add(_amount);
            if (_withEvent)
            {
                if (DiamondsIncreased != null)
                {
                    DiamondsIncreased(_amount);
                }
            }
        }

        public bool UseDiamonds(double _amount)
        {
            if (diamonds.Value >= _amount)
            {
                diamonds.Add(-_amount);
                if (DiamondsDecreased != null)
                {
                    DiamondsDecreased();
                }
                return true;
            }

            return false;
        }

        // Dark Matter

        public event Action<double> DarkMatterIncreased;
        public event Action DarkMatterDecreased;

        private SecureDouble darkMatter = new SecureDouble();
        /// <summary>
        /// Collected dark matter is a separate running total from spendable dark matter; a
        /// ClearAndAddDarkMatter transaction resets it to zero.
        /// </summary>
        private SecureDouble collectedDarkMatter = new SecureDouble();

        public double DarkMatter
        {
            get { return darkMatter.Value; }
        }

        public double CollectedDrakMatter
        {
            get { return collectedDarkMatter.Value; }
        }

        /// <summary>
        /// Unlike AddDarkMatter, this raises no event, whatever _withEvent is.
        /// </summary>
        public void AddCollectedDarkMatter(double _amount, bool _withEvent = true)
        {
            collectedDarkMatter.Add(_amount);
        }

        public void ClearCollectedDarkMatter()
        {
            collectedDarkMatter.SetValue(0);
        }

        /// <summary>
        /// Raises DarkMatterIncreased with the added amount, not the new total, when _withEvent is
        /// true.
        /// </summary>
        public void AddDarkMatter(double _amount, bool _withEvent = true)
        {
            darkMatter.Add(_amount);
            if (_withEvent)
            {
                if (DarkMatterIncreased != null)
                {
                    DarkMatterIncreased(_amount);
                }
            }
        }

        // Premium Currency

        public bool UseDarkMatter(double _amount)
        {
            if (darkMatter.Value >= _amount)
            {
                darkMatter.Add(-_amount);
                if (DarkMatterDecreased != null)
                {
                    DarkMatterDecreased();
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// GetCurrency and UseCurrency use this to pick one of the three balances.
        /// </summary>
        public enum Currency
        {
            Credits,
            Diamonds,
            DarkMatter
        }

        /// <summary>
        /// Returns 0 for a value outside the three named members, for example an integer cast to
        /// Currency.
        /// </summary>
        public double GetCurrency(Currency _currency)
        {
            if (_currency == Currency.Credits)
                return Credits;
            else if (_currency == Currency.Diamonds)
                return Diamonds;
            else if (_currency == Currency.DarkMatter)
                return DarkMatter;

            return 0;
        }

        /// <summary>
        /// Forwards to the matching Use method, so the balance check and decrease event apply; an
        /// unknown value returns false and changes nothing.
        /// </summary>
        public bool UseCurrency(Currency _currency, double _amount)
        {
            if (_currency == Currency.Credits)
            {
                return UseCredits(_amount);
            }
            else if (_currency == Currency.Diamonds)
            {
                return UseDiamonds(_amount);
            }
            else if (_currency == Currency.DarkMatter)
            {
                return UseDarkMatter(_amount);
            }

            return false;
        }

        // Premium Items

        private Dictionary<string, int> premiumPurchaseCounts = new Dictionary<string, int>();
        /// <summary>
        /// Both maps are keyed by the premium item's Id and are replaced by the saved dictionaries
        /// in restoreState.
        /// </summary>
        private Dictionary<string, DateTime> premiumPurchaseDates = new Dictionary<string, DateTime>();

        /// <summary>
        /// A new Id starts at 0 before the increment, so its first purchase records 1. The date is
        /// overwritten with the current UTC time on each purchase, and the state is saved straight
        /// away rather than waiting for autosave.
        /// </summary>
        public void MarkPremiumPurchase(PremiumShopItemConfig _premiumItem)
        {
            String id = _premiumItem.Id;
            if (!premiumPurchaseCounts.ContainsKey(id))
            {
                premiumPurchaseCounts.Add(id, 0);
            }
            premiumPurchaseCounts[id]++;
            if (!premiumPurchaseDates.ContainsKey(id))
            {
                premiumPurchaseDates.Add(id, DateTime.UtcNow);
            }
            else
            {
                premiumPurchaseDates[id] = DateTime.UtcNow;
            }

            saveState();
        }

        /// <summary>
        /// Sums the counts of all items; with {a: 2, b: 1} it returns 3, and 0 when nothing has
        /// been bought.
        /// </summary>
        public int GetPremiumPurchaseCount()
        {
            int result = 0;
            foreach (KeyValuePair<string, int> entry in premiumPurchaseCounts)
            {
                result += entry.Value;
            }
            return result;
        }

        /// <summary>
        /// Items never bought return 0.
        /// </summary>
        public int GetPremiumPurchaseCount(PremiumShopItemConfig _premiumItem)
        {
            UnityEngine.Debug.Log("Check buy count: " + _premiumItem.Id);
            if (premiumPurchaseCounts.ContainsKey(_premiumItem.Id))
            {
                UnityEngine.Debug.Log("count is: " + premiumPurchaseCounts[_premiumItem.Id]);
                return premiumPurchaseCounts[_premiumItem.Id];
            }
            return 0;
        }

        /// <summary>
        /// Starts from 1970-01-01 and keeps any later date, so it returns the most recent purchase
        /// of any item, or 1970-01-01 when there are none.
        /// </summary>
        public DateTime GetLastPurchaseTime()
        {
            DateTime result = new DateTime(1970, 1, 1);
            foreach (KeyValuePair<string, DateTime> entry in premiumPurchaseDates)
            {
                if (DateTime.Compare(result,entry.Value)<0)
                {
                    result = entry.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 1970-01-01 for an item that was never bought, the same value the overload above
        /// uses when no purchase exists.
        /// </summary>
        public DateTime GetLastPurchaseTime(PremiumShopItemConfig _premiumItem)
        {
            if (premiumPurchaseDates.ContainsKey(_premiumItem.Id))
                return premiumPurchaseDates[_premiumItem.Id];
            else
                return new DateTime(1970, 1, 1);
        }

        //Medikits
        private SecureDouble medKits = new SecureDouble(3);
        /// <summary>
        /// The count is stored as a double and truncated to int when read.
        /// </summary>
        public int MedKits
        {
            get { return (int)medKits.Value; }
        }

        /// <summary>
        /// Removes one kit when at least one remains; no event is raised for med kits.
        /// </summary>
        public bool UseMedKit()
        {
            if (medKits.Value > 0)
            {
                medKits.Add(-1);
                return true;
            }

            return false;
        }

        /// <summary>
        /// _withEvent is accepted but not used; the amount is added as given.
        /// </summary>
        public void AddMedKit(int _val, bool _withEvent = true)
        {
            medKits.Add(_val);
        }

        // Missile Storm

        public event Action MissileStormChanged;

        private SecureDouble missileStorm = new SecureDouble();
        public int MissileStorm
        {
            get { return (int)missileStorm.Value; }
        }

        public bool UseMissileStorm()
        {
            if (missileStorm.Value > 0)
            {
                missileStorm.Add(-1);
                if (MissileStormChanged != null)
                {
                    MissileStormChanged();
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the amount, then queues a task that activates the missile storm button and sets its
        /// tutorial key. The task is queued even when _withEvent is false.
        /// </summary>
        public void AddMissileStorm(int _val, bool _withEvent = true)
        {
            missileStorm.Add(_val);

            // The task goes through GlobalTaskQueue.AddDelayableTask rather than calling
            // TutorialManager directly here.
            GlobalTaskQueue.Instance.AddDelayableTask(() =>
            {
                TutorialManager.Instance.ActivateUI("MISSILE_STORM_BUTTON");
                TutorialManager.Instance.SetTutorialKey("ENABLED_MISSILE_STORM_BUTTON", true);
                return true;
            });

				// MissileStormChanged takes no argument, so listeners read MissileStorm for the
				// new count.
				if (_withEvent)
				{
					if (MissileStormChanged != null)
					{
						MissileStormChanged();
					}
				}
        }

        // Generics

        public int GetItemCount(ItemType _item)
        {
            // Item types other than MedKit and MissileStorm return 0.
            if (_item == ItemType.MedKit)
                return MedKits;
            else if (_item == ItemType.MissileStorm)
                return MissileStorm;

            return 0;
        }

        // Free Gift

        public event Action FreeGiftTaken;
        public event Action FreeGiftAvailable;
        private CheatPreventingTimestamp lastFreeGiftTimestamp = new CheatPreventingTimestamp();
        /// <summary>
        /// The free gift becomes available three hours after the last one was taken.
        /// </summary>
        readonly TimeSpan freeGiftTime = new TimeSpan(3, 0, 0);

        /// <summary>
        /// Updates the timestamp and clears freeGiftSignaled, so the next time the cooldown expires
        /// FreeGiftAvailable fires again.
        /// </summary>
        public void MarkLastFreeGift()
        {
            lastFreeGiftTimestamp.UpdateTimeStamp();
            freeGiftSignaled = false;

            if (FreeGiftTaken != null)
            {
                FreeGiftTaken();
            }
        }

        /// <summary>
        /// The time to the next free gift
        /// </summary>
        /// <value>If a free gift is already available TimeSpan.Zero will be returned.</value>
        public TimeSpan TimeToNextFreeGift
        {
            // Reading this property has a side effect: once the cooldown has passed it raises
            // FreeGiftAvailable, once per cooldown. Example: last gift at 10:00, read at 12:30,
            // returns 0:30; read at 13:05, returns zero and fires the event, and later reads
            // return zero silently.
            get
            {
                DateTime nextFreeGift = lastFreeGiftTimestamp.GetTimestamp().Add(freeGiftTime);
                DateTime now = DateTime.UtcNow;

                if (now.CompareTo(nextFreeGift) >= 0)
                {
                    if (!freeGiftSignaled)
                    {
                        freeGiftSignaled = true;
                        if (FreeGiftAvailable != null)
                        {
                            FreeGiftAvailable();
                        }
                    }
                    return TimeSpan.Zero;
                }

                return nextFreeGift.Subtract(now);
            }
        }

        /// <summary>
        /// Set when FreeGiftAvailable has been raised for the current cooldown and reset by
        /// MarkLastFreeGift.
        /// </summary>
        private bool freeGiftSignaled = false;

        /// <summary>
        /// Holds local times of dark matter offer purchases, oldest first, because
        /// MarkDarkMatterOfferPurchase only appends.
        /// </summary>
        private List<DateTime> darkMatterOfferPurchases = new List<DateTime>();

        /// <summary>
        /// Drops entries from before today's local midnight before counting; with purchases
        /// yesterday at 23:00 and today at 09:00, it returns 1.
        /// </summary>
        public int DarkMatterPurchasesToday
        {
            get
            {
                cleanupDarkMatterPurchases();
                return darkMatterOfferPurchases.Count;
            }
        }

        /// <summary>
        /// Removes only from the front and stops at the first entry at or after midnight, relying
        /// on the list staying in time order.
        /// </summary>
        private void cleanupDarkMatterPurchases()
        {
            DateTime now = DateTime.Now;
            DateTime midnight = new DateTime(now.Year, now.Month, now.Day);
            while (darkMatterOfferPurchases.Count > 0)
            {
                // Compare returns a positive value when midnight is later than the entry, meaning
                // the purchase was on an earlier day.
                if (DateTime.Compare(midnight, darkMatterOfferPurchases[0]) > 0)
                {
                    darkMatterOfferPurchases.RemoveAt(0);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Appends the current local time, then trims older days so the list holds only today's
        /// purchases.
        /// </summary>
        public void MarkDarkMatterOfferPurchase()
        {
            darkMatterOfferPurchases.Add(DateTime.Now);
            cleanupDarkMatterPurchases();
        }

        /// <summary>
        /// Sums the DarkMatter balancing value of every boss sector from 1 up to the highest
        /// sector, then multiplies by that sector's multiplicator, the boost value and _factor.
        /// </summary>
        public double GetDarkMatterPackageAmount(double _factor)
        {
            double darkMatter = 0;
            int highestSector = GameProgressManager.Instance.HighestSector;
            // Players below sector 45 are treated as being at sector 45, which sets a floor on the
            // package size.
            if (highestSector < 45)
                highestSector = 45;
            SectorBalancing balancing = SectorBalancing.Instance;
            darkMatter = 0;
            // Only sectors where HasBoss is true add to the sum. For example, boss values summing
            // to 100, a multiplicator of 2, a boost of 1.5 and a factor of 0.5 give 100 × 2 × 1.5
            // × 0.5 = 150.
            for (int i = 1; i <= highestSector; i++)
            {
                if (balancing.HasBoss(i))
                    darkMatter += balancing.GetGenericBalancing(SectorBalancingType.DarkMatter, i);
            }
            // The multiplicator is read for highestSector after the floor of 45 has been applied.
            darkMatter *= balancing.GetGenericBalancing(SectorBalancingType.DarkMatterMultiplicator, highestSector);
            double boosted = BoostManager.Instance.GetBoostedValue(BoostQueryType.DarkMatter, true);
            darkMatter *= boosted * _factor;

            return darkMatter;
        }

        /// <summary>
        /// Each save version repeats the previous fields and adds new ones, and its Convert names
        /// the previous version's Convert as a fallback, forming a chain back to this version.
        /// </summary>
        [Serializable]
        public class SaveData_v01 : ISaveGameData
        {
            public override int Version
            {
                get { return 1; }
            }
            public double Credits;
            public double Diamonds;
            public double DarkMatter;

            public static SaveData_v01 Convert(object _obj)
            {
                // The first version in the chain passes null, so there is no older converter.
                return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
            }
        }

        [Serializable]
        public class SaveData_v02 : ISaveGameData
        {
            public override int Version
            {
                get { return 2; }
            }
            public double Credits;
            public double Diamonds;
            public double DarkMatter;
            public int MedKits = 3;
            public int MissileStorm;
            public DateTime LastFreeGift;

            public static SaveData_v02 Convert(object _obj)
            {
                // Version 2 adds med kits (defaulting to 3), missile storms and the last free gift
                // time.
                return SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);
            }
        }

        [Serializable]
        public class SaveData_v03 : ISaveGameData
        {
            public override int Version
            {
                get { return 3; }
            }
            public double Credits;
            public double Diamonds;
            public double DarkMatter;
            public double CollectedDarkMatter;
            public int MedKits = 3;
            public int MissileStorm;
            public DateTime LastFreeGift;

            public static SaveData_v03 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v03>(_obj, SaveData_v02.Convert);
            }
        }


        /// <summary>
        /// A queued reward: what to grant and how much. Counts for med kits and missile storms are
        /// stored here as doubles and truncated to int when applied.
        /// </summary>
        [Serializable]
        public class TransactionCmd_v01
        {
            public TransactionCmdType Type;
            public double Amount;
        }

        /// <summary>
        /// processTransactionCmd handles each member. ClearAndAddDarkMatter both resets collected
        /// dark matter and adds spendable dark matter.
        /// </summary>
        public enum TransactionCmdType
        {
            AddCredits,
            AddCollectedDarkMatter,
            AddMediKit,
            AddMissileStorm,
            ClearAndAddDarkMatter,
            AddDiamonds
        }

        [Serializable]
        public class SaveData_v04 : ISaveGameData
        {
            public override int Version
            {
                get { return 4; }
            }
            public double Credits;
            public double Diamonds;
            public double DarkMatter;
            public double CollectedDarkMatter;
            public int MedKits = 3;
            public int MissileStorm;
            public DateTime LastFreeGift;

            /// <summary>
            /// Version 4 adds pending transactions keyed by id, so queued grants are saved with the
            /// wallet.
            /// </summary>
            public Dictionary<string, TransactionCmd_v01> Transactions = new Dictionary<string, TransactionCmd_v01>();

            public static SaveData_v04 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v04>(_obj, SaveData_v03.Convert);
            }
        }

        [Serializable]
        public class SaveData_v05 : ISaveGameDataV2
        {
            public override int Version
            {
                get { return 5; }
            }
            public double Credits;
            public double Diamonds;
            public double DarkMatter;
            public double CollectedDarkMatter;
            public int MedKits = 3;
            public int MissileStorm;
            public DateTime LastFreeGift;

            public Dictionary<string, TransactionCmd_v01> Transactions = new Dictionary<string, TransactionCmd_v01>();

            public static SaveData_v05 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v05>(_obj, SaveData_v04.Convert);
            }
        }

        [Serializable]
        public class SaveData_v06 : ISaveGameDataV2
        {
            public override int Version
            {
                get { return 6; }
            }
            public double Credits;
            public double Diamonds;
            public double DarkMatter;
            public double CollectedDarkMatter;
            public int MedKits = 3;
            public int MissileStorm;
            public DateTime LastFreeGift;

            public Dictionary<string, TransactionCmd_v01> Transactions = new Dictionary<string, TransactionCmd_v01>();
            public Dictionary<string, int> PremiumPurchaseCounts = new Dictionary<string, int>();
            public Dictionary<string, DateTime> PremiumPurchaseDates = new Dictionary<string, DateTime>();

            public static SaveData_v06 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v06>(_obj, SaveData_v05.Convert);
            }
        }

        [Serializable]
        public class SaveData_v07 : ISaveGameDataV2
        {
            public override int Version
            {
                get { return 7; }
            }
            public double Credits;
            public double Diamonds;
            public double DarkMatter;
            public double CollectedDarkMatter;
            public int MedKits = 3;
            public int MissileStorm;
            public DateTime LastFreeGift;

            public Dictionary<string, TransactionCmd_v01> Transactions = new Dictionary<string, TransactionCmd_v01>();
            public Dictionary<string, int> PremiumPurchaseCounts = new Dictionary<string, int>();
            public Dictionary<string, DateTime> PremiumPurchaseDates = new Dictionary<string, DateTime>();
            public List<DateTime> DarkMatterPurchases = new List<DateTime>();

            public static SaveData_v07 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v07>(_obj, SaveData_v06.Convert);
            }
        }

        /// <summary>
        /// The version written by getSaveGame and read by restoreState. Within this class, older
        /// versions appear only as steps in the Convert chain.
        /// </summary>
        [Serializable]
        public class SaveData_v08 : SaveGameDataV3
        {
            public override int Version
            {
                get { return 8; }
            }
            public double Credits;
            public double Diamonds;
            public double DarkMatter;
            public double CollectedDarkMatter;
            public int MedKits = 3;
            public int MissileStorm;
            public DateTime LastFreeGift;

            public Dictionary<string, TransactionCmd_v01> Transactions = new Dictionary<string, TransactionCmd_v01>();
            public Dictionary<string, int> PremiumPurchaseCounts = new Dictionary<string, int>();
            public Dictionary<string, DateTime> PremiumPurchaseDates = new Dictionary<string, DateTime>();
            public List<DateTime> DarkMatterPurchases = new List<DateTime>();

            public static SaveData_v08 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v08>(_obj, SaveData_v07.Convert);
            }
        }
        /// <summary>
        /// Pending transactions, keyed by the GUID string from QueueTransaction, and removed once
        /// processed.
        /// </summary>
        Dictionary<string, TransactionCmd_v01> transactions = new Dictionary<string, TransactionCmd_v01>();

        /// <summary>
        /// Restores state before registering the autosave and suspend callbacks, so a callback
        /// never writes the default values that exist before loading.
        /// </summary>
        private WalletManager()
        {
            restoreState();
            SaveGameManager.Instance.AddAutoSaveCallback(saveState);
            SaveGameManager.Instance.AddSuspendCallback(saveState);
        }

        /// <summary>
        /// Every stored save, of whatever version, is converted to SaveData_v08 before use.
        /// </summary>
        public static SaveData_v08 ConvertSaveGame(object _obj)
        {
            return SaveData_v08.Convert(_obj);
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

        private void restoreState()
        {
            // Field values replace the in-memory balances, including the initial med kit count of
            // 3.
            SaveGameDataV3 save = SaveGameManager.Instance.GetState(this);
            SaveData_v08 save2 = ConvertSaveGame(save);

            credits.SetValue(save2.Credits);
            diamonds.SetValue(save2.Diamonds);
            darkMatter.SetValue(save2.DarkMatter);
            medKits.SetValue(save2.MedKits);
            missileStorm.SetValue(save2.MissileStorm);
            collectedDarkMatter.SetValue(save2.CollectedDarkMatter);

            // A new timestamp object is built from the saved time, replacing the old one.
            lastFreeGiftTimestamp = new CheatPreventingTimestamp(save2.LastFreeGift);

            // These fields now refer to the collections held by the converted save object. Later
            // changes to the wallet act on those same collections, not on copies.
            transactions = save2.Transactions;
            premiumPurchaseCounts = save2.PremiumPurchaseCounts;
            premiumPurchaseDates = save2.PremiumPurchaseDates;
            darkMatterOfferPurchases = save2.DarkMatterPurchases;
        }

        /// <summary>
        /// Puts the live collections into the new save object by reference, next to snapshot values
        /// of the balances.
        /// </summary>
        private SaveGameDataV3 getSaveGame()
        {
            SaveData_v08 save = new SaveData_v08()
            {
                Credits = credits.Value,
                Diamonds = diamonds.Value,
                DarkMatter = darkMatter.Value,
                CollectedDarkMatter = collectedDarkMatter.Value,
                MedKits = (int)medKits.Value,
                MissileStorm = (int)missileStorm.Value,
                LastFreeGift = lastFreeGiftTimestamp.GetTimestamp(),
                Transactions = transactions,
                PremiumPurchaseCounts = premiumPurchaseCounts,
                PremiumPurchaseDates = premiumPurchaseDates,
                DarkMatterPurchases = darkMatterOfferPurchases
            };
            return save;
        }

        private void saveState()
        {
            SaveGameDataV3 save = getSaveGame();
            // GameContext's playtime is stored together with the save.
            SaveGameManager.Instance.StoreSaveGame(this, save, GameContext.Instance.Playtime);
        }


        /// <summary>
        /// Records the command under a fresh GUID and returns a delegate that applies it. Until the
        /// delegate runs, the entry stays in transactions and is written with each save, so it
        /// remains pending across saves and restores.
        /// </summary>
        public Action QueueTransaction(TransactionCmdType _cmd, double _amount)
        {
            string id = Guid.NewGuid().ToString();
            transactions.Add(id,new TransactionCmd_v01() { Type = _cmd, Amount = _amount });
            // Captures only the id, so invoking the delegate again, or after
            // ProcessAllPendingTransactions has cleared the entry, does nothing.
            return delegate { ProcessTransaction(id); };
        }

        /// <summary>
        /// Checks every type with separate ifs, so each command runs exactly the branch that
        /// matches its Type.
        /// </summary>
        private void processTransactionCmd(TransactionCmd_v01 _cmd, bool _withEvent = true)
        {
            if (_cmd.Type == TransactionCmdType.AddCollectedDarkMatter)
            {
                AddCollectedDarkMatter(_cmd.Amount, _withEvent);
            }

            if (_cmd.Type == TransactionCmdType.AddCredits)
            {
                AddCredits(_cmd.Amount, _withEvent);
            }

            if (_cmd.Type == TransactionCmdType.AddMediKit)
            {
                AddMedKit((int)_cmd.Amount, _withEvent);
            }

            if (_cmd.Type == TransactionCmdType.AddMissileStorm)
            {
                AddMissileStorm((int)_cmd.Amount, _withEvent);
            }

            if (_cmd.Type == TransactionCmdType.AddDiamonds)
            {
                AddDiamonds(_cmd.Amount, _withEvent);
            }

            // Collected dark matter is cleared before the amount is added to spendable dark
            // matter. The grant is reported to TrackingUtility even when _withEvent is false.
            if (_cmd.Type == TransactionCmdType.ClearAndAddDarkMatter)
            {
                ClearCollectedDarkMatter();
                AddDarkMatter(_cmd.Amount, _withEvent);

                TrackingUtility.TrackCurrencyGiven("DimensionJump", WalletManager.Currency.DarkMatter.ToString(), (float)_cmd.Amount);
            }
        }

        
        /// <summary>
        /// An unknown id, or one already processed, is ignored.
        /// </summary>
        public void ProcessTransaction(string _id)
        {
            if (transactions.ContainsKey(_id))
            {
                processTransactionCmd(transactions[_id], true);

                // Removal happens after the grant is applied, so a transaction runs at most once
                // through this method.
                transactions.Remove(_id);
            }
        }
        
        /// <summary>
        /// Applies every pending transaction with events suppressed. The missile storm tutorial
        /// task and the dark matter tracking still run, because they do not depend on _withEvent.
        /// </summary>
        public void ProcessAllPendingTransactions()
        {
            if (transactions.Count > 0)
            {
                foreach (TransactionCmd_v01 cmd in transactions.Values)
                {
                    processTransactionCmd(cmd,false);
                }

                // Clears once after the loop instead of removing entries inside the foreach, which
                // would change the collection being enumerated.
                transactions.Clear();
            }
        }

        public void SaveState()
        {
            saveState();
        }
    }
}
