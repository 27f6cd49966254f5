/*
 * Takes today's raffle reward and checks that it is the first entry of this month's list and that
 * no second reward is then available. After a restart, no reward is available either, and one
 * taken day is counted. Setting the private lastTaken field to one day earlier by reflection
 * stands in for waiting a real day, and makes a reward available again.
 */
using System;
using System.Reflection;
using aldetor;
using aldetor.config;
using Xunit;

namespace Game.Tests
{
    [Collection("GameState")]
    public class DailyRaffleTests
    {
        [Fact]
        public void DailyRaffleGivesOneRewardADay()
        {
            GameRun.StartFresh();
            DailyRaffleManager raffle = DailyRaffleManager.Instance;
            Assert.True(raffle.IsRewardAvailable);

            DailyRaffleConfig.RewardWithTransaction reward = raffle.MarkTodaysRewardTaken();
            Assert.Same(raffle.GetThisMonthsList()[0], reward.Reward);
            Assert.False(raffle.IsRewardAvailable);

            GameRun.Restart();
            raffle = DailyRaffleManager.Instance;
            Assert.False(raffle.IsRewardAvailable);
            Assert.Equal(1, raffle.GetTakenDaysOfThisMonth());

            // A day later the next reward may be taken.
            typeof(DailyRaffleManager).GetField("lastTaken", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(raffle, DateTime.Now.AddDays(-1));
            Assert.True(raffle.IsRewardAvailable);
        }
    }
}
