/*
 * Plays the level through the game's singleton managers and simulated engine frames, checking
 * waves, the boss fight, the player's death and tap to shoot. Each test calls Start to reset and
 * boot a fresh game. It then advances game time with GameRun.StepUntil, whose condition is polled
 * frame by frame until it holds or the time limit runs out, and asserts on the wallet, progress,
 * ship and enemy managers. Tests in the shared "GameState" collection are not run in parallel by
 * xUnit, so they never share these singletons with a concurrent test.
 */
using System.Reflection;
using aldetor;
using aldetor.balancing;
using aldetor.config;
using aldetor.statemachine;
using aldetor.statistics;
using aldetor.ui;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The level's jobs played from the start: waves, the boss fight, the player's death and tap to shoot.
    /// </summary>
    [Collection("GameState")]
    public class LevelTests
    {
        /// <summary>
        /// Looked up on each access, so it follows whichever ship ShipManager holds at that moment;
        /// the death test checks it for null while waiting for the respawn.
        /// </summary>
        static PlayerShip Ship { get { return ShipManager.Instance.PlayerShip; } }

        static GameProgressManager Progress { get { return GameProgressManager.Instance; } }

        /// <summary>A fresh game in its first sector; the machine gun bought as from the upgrade menu if asked.</summary>
        static void Start(bool _machineGun)
        {
            // StartFresh comes before Boot, so the booted game starts from a clean state and not
            // from whatever an earlier test left behind.
            GameRun.StartFresh();
            GameRun.Boot();
            if (_machineGun)
            {
                // Exactly the upgrade's cost is added, so buying the upgrade leaves the credits
                // where they began; the wave test's credit checks depend on this.
                WalletManager.Instance.AddCredits(ShipManager.Instance.GetShipPropertyUpgradeCost(ShipPropertyType.MachineGun));
                ShipManager.Instance.UpgradeShipProperty(ShipPropertyType.MachineGun);
            }
        }

        /// <summary>
        /// Steps one frame first, so a button shown by the previous step is active before the
        /// click. Returns Engine.Click's result, which callers assert to be true.
        /// </summary>
        static bool Click(Button _button)
        {
            Engine.Step();
            return Engine.Click(_button);
        }

        [Fact]
        public void WavesRunDownTheSectorAndJumpToTheNextWithANewBackground()
        {
            // With the machine gun the ship kills enemies on its own, without any taps.
            Start(true);
            Object background = Object.FindObjectOfType<ScrollingBackground>();
            int enemies = Progress.LeftEnemiesInSector;

            // The first kill must pay exactly sector 1's credits for one enemy, because the
            // upgrade purchase left the wallet where it started.
            Assert.True(GameRun.StepUntil(() => Progress.LeftEnemiesInSector == enemies - 1, 20f));
            Assert.Equal(SectorBalancing.Instance.GetEnemyCredits(1), WalletManager.Instance.Credits);
            Assert.True(GameRun.StepUntil(() => Progress.CurrentSector == 2, 60f));
            // Every enemy in the sector pays the same amount: with 10 enemies at 5 credits each,
            // the wallet must hold 50 when sector 2 begins.
            Assert.Equal(enemies * SectorBalancing.Instance.GetEnemyCredits(1), WalletManager.Instance.Credits);
            // NotSame compares object identity, so the jump must create a new background object
            // rather than reuse the old one.
            Assert.NotSame(background, Object.FindObjectOfType<ScrollingBackground>());
            Assert.True(GameRun.StepUntil(() => EnemyManager.Instance.GetAll().Count > 0, 10f));
        }

        [Fact]
        public void BossFightCanBeContinuedGivenUpEscapedAndWon()
        {
            Start(true);
            // Both the fight flag and a spawned boss are required; the boss is found by the name
            // Unity gives an instantiated clone.
            Assert.True(GameRun.StepUntil(() => Progress.IsBossFightInProgress && EnemyManager.Instance.GetByName("Boss(Clone)") != null, 60f));

            // The boss outguns the ship: a med kit continues the fight, the next time the player gives up.
            DeathWarningScreen warning = null;
            Assert.True(GameRun.StepUntil(() => (warning = Object.FindObjectOfType<DeathWarningScreen>()) != null, 30f));
            Assert.True(Click(warning.ContinueButton));
            Assert.Equal(2, WalletManager.Instance.MedKits);
            // Waits until the warning has closed and the ship is taking damage again, so the next
            // search cannot return the screen already answered.
            Assert.True(GameRun.StepUntil(() => Ship.Destructible.HealthPercentage < 1f && Object.FindObjectOfType<DeathWarningScreen>() == null));
            Assert.True(GameRun.StepUntil(() => (warning = Object.FindObjectOfType<DeathWarningScreen>()) != null, 30f));
            Assert.True(Click(warning.GiveUpButton));
            GameProgressUI progressUI = Object.FindObjectOfType<GameProgressUI>();
            // After giving up, the fight-boss button comes back and LastBossFailed is set.
            Assert.True(GameRun.StepUntil(() => progressUI.FightBossButton.gameObject.activeInHierarchy, 20f));
            Assert.True(Progress.LastBossFailed);

            // Fight again and run away.
            Assert.True(Click(progressUI.FightBossButton));
            Assert.True(GameRun.StepUntil(() => progressUI.ExitBossButton.gameObject.activeInHierarchy, 10f));
            Assert.True(Click(progressUI.ExitBossButton));
            Assert.True(GameRun.StepUntil(() => progressUI.FightBossButton.gameObject.activeInHierarchy, 20f));
            Assert.False(Progress.IsBossFightInProgress);
            // The ship released alive twice is handed out again with one Died handler of its own, so it dies once.
            System.Delegate died = (System.Delegate)typeof(Destructible).GetField("Died", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Ship.Destructible);
            Assert.Single(died.GetInvocationList(), d => d.Target == Ship);

            // Fight again and win by tapping the boss.
            double credits = WalletManager.Instance.Credits;
            int frame = 0;
            Assert.True(Click(progressUI.FightBossButton));
            Assert.True(GameRun.StepUntil(() =>
            {
                Enemy boss = EnemyManager.Instance.GetByName("Boss(Clone)");
                // Because && short-circuits, frame counts only frames in which the boss exists, so
                // every second such frame taps it.
                if (boss != null && ++frame % 2 == 0)
                {
                    GameRun.Tap(boss.Position);
                }
                return Progress.CurrentSector == 3;
            }, 60f));
            Assert.Equal(SectorBalancing.Instance.GetGenericBalancing(SectorBalancingType.DarkMatter, 2), WalletManager.Instance.CollectedDrakMatter);
            // A lower bound only: 150 times sector 2's per-enemy credits, since kills and taps
            // during the fight may add more.
            Assert.True(WalletManager.Instance.Credits - credits >= SectorBalancing.Instance.GetEnemyCredits(2) * 150);
            PlayerShipAbilityConfig unlock = AbilityManager.Instance.GetAbilityUnlock(2);
            // A sector with no ability unlock passes; otherwise the unlocked ability must be among
            // the assigned ones.
            Assert.True(unlock == null || ShipManager.Instance.AssignedAbilities.ContainsValue(unlock.Id));
        }

        [Fact]
        public void PlayerKilledInAWaveRespawnsWithTheGroupKilledAndNoCurrencyLost()
        {
            // Without the machine gun the ship damages enemies only when the player taps.
            Start(false);
            int frame = 0;
            // A few taps earn the first credits; then the ship is left to the enemies' fire.
            Assert.True(GameRun.StepUntil(() =>
            {
                Enemy enemy = EnemyManager.Instance.GetNearestEnemy(Vector3.zero);
                // A tap on every tenth frame with an enemy present is enough to earn the first
                // credits.
                if (enemy != null && ++frame % 10 == 0)
                {
                    GameRun.Tap(enemy.Position);
                }
                return WalletManager.Instance.Credits > 0;
            }, 20f));
            double credits = WalletManager.Instance.Credits;
            int medKits = WalletManager.Instance.MedKits;
            float since = Time.time;
            float health = Ship.Destructible.HealthPercentage;

            Assert.True(GameRun.StepUntil(() => !Ship.IsAlive, 90f));
            // The enemies' fire is capped at the sector's enemy DPS.
            double hull = ShipManager.Instance.GetShipPropertyValue(ShipPropertyType.Hull);
            // Death cannot come sooner than remaining health times hull divided by the sector's
            // enemy DPS, with one second of slack for frame steps. For example, health 1.0, hull
            // 100 and DPS 10 require at least 9 seconds.
            Assert.True(Time.time - since >= health * hull / SectorBalancing.Instance.GetEnemyDPS(1) - 1f);
            // After death the enemies are cleared and no command group stays active, before
            // anything respawns.
            Assert.True(GameRun.StepUntil(() => EnemyManager.Instance.GetAll().Count == 0 && CommandGroupManager.Instance.CurrentState == CommandGroupHandler.HandlerState.NoGroupActive, 5f));
            Assert.True(GameRun.StepUntil(() => Ship != null && Ship.IsAlive && EnemyManager.Instance.GetAll().Count > 0, 20f));
            Assert.Equal(1f, Ship.Destructible.HealthPercentage);
            // Credits and med kits must equal the values from before the death.
            Assert.Equal(credits, WalletManager.Instance.Credits);
            Assert.Equal(medKits, WalletManager.Instance.MedKits);
        }

        [Fact]
        public void TapFiresAMissileAtTheEnemyNearestToItAndCountsAClick()
        {
            Start(false);
            Enemy target = null;
            Assert.True(GameRun.StepUntil(() =>
            {
                var enemies = EnemyManager.Instance.GetAll();
                // Picks the second listed enemy once it is closer than 40 on z. The tap then aims
                // away from the first enemy, whose full health is checked at the end.
                target = enemies.Count >= 2 && enemies[1].Position.z < 40f ? enemies[1] : null;
                return target != null;
            }, 20f));
            // The click counter is private, so it is read by reflection before and after the tap.
            FieldInfo clicks = typeof(SectorStatistics).GetField("sectorClicks", BindingFlags.Instance | BindingFlags.NonPublic);
            int before = (int)clicks.GetValue(SectorStatistics.Instance);

            GameRun.Tap(target.Position);
            // One frame lets the tap be processed and counted.
            Engine.Step();
            Assert.Equal(before + 1, (int)clicks.GetValue(SectorStatistics.Instance));
            Assert.True(GameRun.StepUntil(() => target.Destructible.HealthPercentage < 1f, 3f));
            // The first enemy in the list is untouched, which shows the missile went only to the
            // enemy nearest the tap.
            Assert.Equal(1f, EnemyManager.Instance.GetAll()[0].Destructible.HealthPercentage);
        }
    }
}
