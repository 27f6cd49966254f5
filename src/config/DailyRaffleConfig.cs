/*
 * Asset listing the daily raffle's possible rewards, each a reward type with an amount.
 * RewardWithTransaction pairs a reward with an action to run alongside it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace aldetor.config
{
    [CreateAssetMenu(menuName = "AldeTor/Daily Raffle")]
    public class DailyRaffleConfig : ScriptableObject
    {
        /// <summary>
        /// Explicit values pin the integers Unity serializes, so reordering the members keeps the
        /// reward types of existing assets.
        /// </summary>
        public enum DailyRaffleRewardType
        {
            Credits = 0,
            Diamonds = 1,
            RepairKit = 2,
            HyperDrive = 3
        }

        [Serializable]
        public class DailyRaffleReward
        {
            public DailyRaffleRewardType Type;
            public double Amount;
        }

        public class RewardWithTransaction
        {
            public DailyRaffleReward Reward;
            public Action Transaction;
        }

        public List<DailyRaffleReward> Rewards;
    }
}
