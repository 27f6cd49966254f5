/*
 * Keeps the daily raffle state: which rewards this month offers and how many have been taken.
 * Instance builds the one object on first use, picking the first DailyRaffleConfig in Resources
 * and restoring lastTaken and takenDays from SaveGameManager. RefreshData reloads those two
 * fields, and SaveData writes them back. IsRewardAvailable allows one claim per calendar day while
 * this month's taken count is below the month's list length. MarkTodaysRewardTaken advances the
 * count, saves at once and queues the matching wallet transaction.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using aldetor.savegame;
using aldetor.tracking;
using UnityEngine;

namespace aldetor
{
    /// <summary>
    /// Lazily created singleton for the daily raffle: one reward a day, taken in the order of the
    /// config's list, restarting with the first reward each month.
    /// </summary>
    public class DailyRaffleManager : ISaveGameDataManager
    {
        /// <summary>
        /// TakenDays counts the rewards taken in the month of LastTaken.
        /// </summary>
        [Serializable]
        public class SaveData_v01 : SaveGameDataV3
        {
            public DateTime LastTaken;
            public int TakenDays;

            public override int Version
            {
                get { return 1; }
            }

            public static SaveData_v01 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
            }
        }

        private static DailyRaffleManager instance;

        private readonly DailyRaffleConfig config;
        private DateTime lastTaken;
        private int takenDays;

        private DailyRaffleManager()
        {
            // When several configs exist, only the first one found is used. With none, config
            // stays null, the month's list is empty and no reward is ever available.
            DailyRaffleConfig[] configs = Resources.LoadAll<DailyRaffleConfig>("Config");
            if (configs.Length > 0)
            {
                config = configs[0];
            }
            restoreState();
        }

        public static DailyRaffleManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DailyRaffleManager();
                }
                return instance;
            }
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
            // Both fields are overwritten with whatever the save game holds for this manager,
            // which discards any unsaved changes.
            SaveData_v01 data = SaveData_v01.Convert(SaveGameManager.Instance.GetState(this));
            lastTaken = data.LastTaken;
            takenDays = data.TakenDays;
        }

        private void saveState()
        {
            SaveData_v01 data = new SaveData_v01();
            data.LastTaken = lastTaken;
            data.TakenDays = takenDays;
            SaveGameManager.Instance.StoreSaveGame(this, data, GameContext.Instance.Playtime);
        }

        /// <summary>
        /// The config's rewards, cut to the number of days of the current month.
        /// </summary>
        public List<DailyRaffleConfig.DailyRaffleReward> GetThisMonthsList()
        {
            DateTime now = DateTime.Now;
            List<DailyRaffleConfig.DailyRaffleReward> list = new List<DailyRaffleConfig.DailyRaffleReward>();
            if (config != null && config.Rewards != null)
            {
                // Example: in a 28-day February with 31 configured rewards, days = min(28, 31) =
                // 28, so rewards 29 to 31 are not offered. With only 20 rewards, all 20 are
                // offered.
                int days = Math.Min(DateTime.DaysInMonth(now.Year, now.Month), config.Rewards.Count);
                list.AddRange(config.Rewards.GetRange(0, days));
            }
            return list;
        }

        public int GetTakenDaysOfThisMonth()
        {
            DateTime now = DateTime.Now;
            // Both year and month must match. A lastTaken from the same month of an earlier year
            // counts as nothing taken.
            if (lastTaken.Year == now.Year && lastTaken.Month == now.Month)
            {
                return takenDays;
            }
            return 0;
        }

        public bool IsRewardAvailable
        {
            get
            {
                // Both checks use local time. Example: after a claim on the 3rd, nothing is
                // available for the rest of the 3rd; on the 4th a reward is available again if
                // takenDays is below the list count.
                return lastTaken.Date != DateTime.Now.Date && GetTakenDaysOfThisMonth() < GetThisMonthsList().Count;
            }
        }

        /// <summary>
        /// Takes the next reward of this month and stores that today is taken. The reward itself
        /// reaches the wallet only when the returned transaction is called.
        /// </summary>
        public DailyRaffleConfig.RewardWithTransaction MarkTodaysRewardTaken()
        {
            // day indexes this month's list, so the first claim after a month change takes reward
            // 0. If this is called when IsRewardAvailable is false, day can equal the list count,
            // and the indexer then throws.
            int day = GetTakenDaysOfThisMonth();
            DailyRaffleConfig.DailyRaffleReward reward = GetThisMonthsList()[day];
            takenDays = day + 1;
            lastTaken = DateTime.Now;
            // The taken state is saved before the transaction is queued.
            saveState();

            TrackingUtility.TrackDailyReward(takenDays, reward.Type.ToString(), reward.Amount);

            // AddCredits is the default, so any reward type other than Diamonds, RepairKit or
            // HyperDrive adds credits.
            WalletManager.TransactionCmdType cmd = WalletManager.TransactionCmdType.AddCredits;
            if (reward.Type == DailyRaffleConfig.DailyRaffleRewardType.Diamonds)
            {
                cmd = WalletManager.TransactionCmdType.AddDiamonds;
            }
            if (reward.Type == DailyRaffleConfig.DailyRaffleRewardType.RepairKit)
            {
                cmd = WalletManager.TransactionCmdType.AddMediKit;
            }
            if (reward.Type == DailyRaffleConfig.DailyRaffleRewardType.HyperDrive)
            {
                cmd = WalletManager.TransactionCmdType.AddMissileStorm;
            }

            DailyRaffleConfig.RewardWithTransaction result = new DailyRaffleConfig.RewardWithTransaction();
            result.Reward = reward;
            result.Transaction = WalletManager.Instance.QueueTransaction(cmd, reward.Amount);
            return result;
        }
    }
}
