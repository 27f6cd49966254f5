/*
 * Boots the game on a fresh save and plays level features as a player would: chest boosts,
 * HyperDrive, objectives and abilities. Each test steps the shared engine through GameRun, taps or
 * clicks through Engine, and checks the results on the managers' singletons, some of them through
 * private fields read by reflection. ClickHyperDrive and OpenObjectives are helpers used by
 * several tests. A HyperDrive charge is a MissileStorm in the wallet: the helper adds one, and the
 * HyperDrive test finds the count back at 0 after the click.
 */
using System.Linq;
using aldetor;
using aldetor.config;
using aldetor.objectives;
using aldetor.ui;
using aldetor.util;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("GameState")]
    public class LevelExtrasTests
    {
        /// <summary>A charge, as the booster shop sells it, spent on the HyperDrive button.</summary>
        static bool ClickHyperDrive()
        {
            WalletManager.Instance.AddMissileStorm(1);
            Engine.Step();
            // Engine.Click reports whether the click was taken, and the callers assert on that.
            return Engine.Click(Object.FindObjectOfType<HyperDriveButton>().GetComponent<TutorialAwareButton>().Button);
        }

        [Fact]
        public void ChestTapOpensPopupAndAdTriplesReward()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            // The chest must appear within 60 s of game time before the next boost can be set and
            // the chest tapped.
            Assert.True(GameRun.StepUntil(() => Object.FindObjectOfType<Chest>() != null, 60f));
            // A currency reward; the timed ones have their own test.
            InstantBoostManager.Instance.SetNextBoost(Resources.Load<InstantBoostConfig>("Config/InstantBoosts/Diamonds"));
            Engine.Step(5);
            // The tap is placed at the chest's screen point and takes effect on the next frame;
            // the popup then has 2 s to appear.
            GameRun.Tap(Object.FindObjectOfType<Chest>().transform.position);
            Assert.True(GameRun.StepUntil(() => Object.FindObjectOfType<InstantBoostPopupScreen>() != null, 2f));
            InstantBoostPopupScreen popup = Object.FindObjectOfType<InstantBoostPopupScreen>();
            Engine.Step(5);
            // The boost shown is found by matching the popup's title text against the localized
            // titles of every InstantBoostConfig under Config, so the expected amount comes from
            // the config the popup really shows.
            InstantBoostConfig boost = Resources.LoadAll<InstantBoostConfig>("Config").First(c => c.Title.LocalizedText == popup.Title.text);
            Assert.True(Engine.Click(popup.DoubleButton));
            // The 30 steps come between the double click and reading the wallet, so what the
            // activation adds is measured on its own.
            Engine.Step(30);
            double credits = WalletManager.Instance.Credits, diamonds = WalletManager.Instance.Diamonds;
            Assert.True(Engine.Click(popup.ActivateButton));
            // Only the currency of the boost's type is compared, credits or diamonds.
            double paid = boost.Type == InstantBoostType.Credits ? WalletManager.Instance.Credits - credits : WalletManager.Instance.Diamonds - diamonds;
            // Three times the amount, to 3 decimals; a credits boost first turns its amount into
            // idle credits. Example: a diamonds boost with Amount 10 must add 30 diamonds.
            Assert.Equal(3 * (boost.Type == InstantBoostType.Credits ? GameUtil.CalculateIdleCredits(boost.Amount) : boost.Amount), paid, 3);

            // The chest cadence goes on from the save after a restart.
            System.Reflection.FieldInfo next = typeof(InstantBoostManager).GetField("nextActivationTime", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            // nextActivationTime is read from the private field before the restart, and compared
            // with the same field after the new boot.
            float saved = (float)next.GetValue(InstantBoostManager.Instance);
            GameRun.Restart();
            GameRun.Boot();
            // The expected value is 30 more than the saved one, capped at 180: a saved 100 must
            // come back as 130, and a saved 170 as 180.
            Assert.Equal(System.Math.Min(saved + 30, 180), (float)next.GetValue(InstantBoostManager.Instance));
        }

        [Fact]
        public void TimedInstantBoostRaisesValueForItsDurationThenReverts()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            InstantBoostConfig boost = Resources.Load<InstantBoostConfig>("Config/InstantBoosts/MGDamage");
            // The machine gun damage before the boost, used as the base for every later check.
            double damage = BoostManager.Instance.GetBoostedValue(BoostQueryType.MachineGunDamage);
            Assert.True(GameRun.StepUntil(() => Object.FindObjectOfType<Chest>() != null, 60f));
            InstantBoostManager.Instance.SetNextBoost(boost);
            Engine.Step(5);
            GameRun.Tap(Object.FindObjectOfType<Chest>().transform.position);
            InstantBoostPopupScreen popup = GameRun.Find<InstantBoostPopupScreen>(2f);
            Assert.Equal(boost.Title.LocalizedText, popup.Title.text);
            Assert.True(Engine.Click(popup.ActivateButton));
            // The boost adds its Amount to the base; it does not multiply it. The check is to 6
            // decimals.
            Assert.Equal(damage + boost.Amount, BoostManager.Instance.GetBoostedValue(BoostQueryType.MachineGunDamage), 6);
            Assert.True(InstantBoostUI.Instance.Icon.gameObject.activeSelf);

            // Running to one second before the boost's Duration, the raised value must still hold.
            Engine.RunFor(boost.Duration - 1f);
            Assert.Equal(damage + boost.Amount, BoostManager.Instance.GetBoostedValue(BoostQueryType.MachineGunDamage), 6);
            // The boost's time stands still while a sector change plays.
            Assert.True(GameRun.StepUntil(() => !InstantBoostUI.Instance.Icon.gameObject.activeSelf, 10f));
            // Once the icon is hidden, the damage is back at the base value.
            Assert.Equal(damage, BoostManager.Instance.GetBoostedValue(BoostQueryType.MachineGunDamage), 6);
        }

        [Fact]
        public void HyperDriveSpendsChargeDoublesAndCreditsKills()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            HyperDriveContext drive = Object.FindObjectOfType<HyperDriveContext>();
            double damage = BoostManager.Instance.GetBoostedValue(BoostQueryType.MachineGunDamage);
            Assert.True(ClickHyperDrive());
            // Credits, kills and the sector are read after the click, so only what happens under
            // the drive is counted.
            double credits = WalletManager.Instance.Credits;
            int killed = GameProgressManager.Instance.KilledEnemiesInSector, sector = GameProgressManager.Instance.CurrentSector;
            Assert.Equal(0, WalletManager.Instance.MissileStorm);
            Assert.True(drive.Active);
            // While the drive is active, machine gun damage is doubled.
            Assert.Equal(2 * damage, BoostManager.Instance.GetBoostedValue(BoostQueryType.MachineGunDamage), 6);
            Engine.RunFor(1f);
            int kills = GameProgressManager.Instance.KilledEnemiesInSector - killed;
            Assert.True(kills > 0);
            // Each kill must pay double the sector's enemy credits. Example: 3 kills at 5 credits
            // each must add 30.
            Assert.Equal(kills * aldetor.balancing.SectorBalancing.Instance.GetEnemyCredits(sector) * 2, WalletManager.Instance.Credits - credits, 3);
            // The drive must end within 15 s, and the damage then goes back to the base.
            Assert.True(GameRun.StepUntil(() => !drive.Active, 15f));
            Assert.Equal(damage, BoostManager.Instance.GetBoostedValue(BoostQueryType.MachineGunDamage), 6);
        }

        [Fact]
        public void ActivatedObjectivesCountKillsSectorsAndUpgrades()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            Assert.True(GameRun.StepUntil(() => ObjectivesManager.Instance.IsActive, 5f));
            ObjectiveState[] states = ObjectivesManager.Instance.activeObjectives.ToArray();
            // The three active objectives must all be of different types, and each is later
            // checked against its value recorded here.
            Assert.Equal(3, states.Select(o => o.Type).Distinct().Count());
            double[] before = states.Select(o => o.CurrentValue).ToArray();
            Assert.True(ClickHyperDrive());
            // HyperDrive kills enemies and reaches sector 2; then the credits added buy every
            // upgrade the menu lists, so kills, a sector and upgrades are all counted.
            Assert.True(GameRun.StepUntil(() => GameProgressManager.Instance.CurrentSector == 2, 15f));
            Assert.True(Engine.Click(Object.FindObjectOfType<MainMenu>().UpgradeButton.Button));
            Assert.True(GameRun.StepUntil(() => Object.FindObjectOfType<UpgradePropertyEntryUI>() != null, 5f));
            Engine.Step(10);
            WalletManager.Instance.AddCredits(1e6);
            Engine.Step();
            foreach (UpgradePropertyEntryUI entry in Object.FindObjectOfType<UpgradeMenuScreen>().Content.GetComponentsInChildren<UpgradePropertyEntryUI>())
            {
                Assert.True(Engine.Click(entry.UpgradeButton));
            }
            // Every one of the three objectives must have moved past its value recorded before.
            Assert.All(Enumerable.Range(0, 3), i => Assert.True(states[i].CurrentValue > before[i]));
        }

        /// <summary>The objectives screen as its button opens it, with its three entries.</summary>
        static ObjectiveMenuEntryUI[] OpenObjectives()
        {
            // Open clicks the button, waits for the screen, and steps on until it has faded in.
            ObjectiveMenuScreen screen = GameRun.Open<ObjectiveMenuScreen>(Object.FindObjectOfType<MainMenu>().ObjectivesButton.Button);
            return screen.Content.GetComponentsInChildren<ObjectiveMenuEntryUI>();
        }

        [Fact]
        public void ObjectivesScreenTakesACompletedRewardOnceAndShowsItsIncompleteRedraw()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            Assert.True(GameRun.StepUntil(() => ObjectivesManager.Instance.IsActive, 5f));
            ObjectiveMenuEntryUI[] entries = OpenObjectives();
            Assert.Equal(3, entries.Length);
            // No objective is complete yet, so none of the three take buttons accepts a click.
            Assert.All(entries, e => Assert.False(Engine.Click(e.TakeButton.Button)));
            Assert.True(Engine.Click(Object.FindObjectOfType<ObjectiveMenuScreen>().CloseButton.Button));
            Assert.True(GameRun.StepUntil(() => Object.FindObjectOfType<ObjectiveMenuScreen>() == null, 5f));
            // Exactly one objective must be of the machine gun type; its index is kept to find its
            // entry again after the screen is reopened.
            ObjectiveState machineGun = ObjectivesManager.Instance.activeObjectives.Single(o => o.Type == ObjectiveConfig.ObjectiveType.UpgradeMachinegun);
            int index = ObjectivesManager.Instance.activeObjectives.IndexOf(machineGun);
            // 1e9 credits are added so that the loop, one upgrade level at a time, runs until the
            // objective counts as completed.
            WalletManager.Instance.AddCredits(1e9);
            while (!machineGun.IsCompleted)
            {
                ShipManager.Instance.UpgradeShipProperty(ShipPropertyType.MachineGun);
            }
            // Reopened, the pooled entries are taken again.
            entries = OpenObjectives();
            double diamonds = WalletManager.Instance.Diamonds;
            Assert.True(Engine.Click(entries[index].TakeButton.Button));
            // Taking the completed objective gives 5 diamonds.
            Assert.Equal(diamonds + 5, WalletManager.Instance.Diamonds);
            // The other two types are active, so the redraw repeats the rewarded one.
            ObjectiveState next = ObjectivesManager.Instance.activeObjectives[index];
            Assert.NotSame(machineGun, next);
            // The new objective in the same slot asks for a machine gun level above the current
            // one.
            Assert.True(next.NeededValue > ShipManager.Instance.GetLevel(ShipPropertyType.MachineGun));
            // The entry is read again from the screen's content at the same index, because the
            // screen redraws it after the reward is taken.
            ObjectiveMenuEntryUI shown = Object.FindObjectOfType<ObjectiveMenuScreen>().Content.GetComponentsInChildren<ObjectiveMenuEntryUI>()[index];
            Assert.Equal("Upgrade the machine gun to level " + next.NeededValue, shown.Description.text);
            // The redrawn objective is not complete, so its take button is shown as not
            // interactable.
            Assert.False(shown.TakeButton.Button.interactable);
        }

        [Fact]
        public void AbilityAssignedInMenuIsUsedAndCoolsDown()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            Assert.True(ClickHyperDrive());
            // The test waits both for sector 2 as the highest sector and for the drive to end
            // before it opens the ability menu.
            Assert.True(GameRun.StepUntil(() => GameProgressManager.Instance.HighestSector == 2 && !Object.FindObjectOfType<HyperDriveContext>().Active, 15f));
            Assert.True(Engine.Click(Object.FindObjectOfType<MainMenu>().AbilityMenuButton.Button));
            Assert.True(GameRun.StepUntil(() => Object.FindObjectOfType<AbilityMenuScreen>() != null, 5f));
            // The settings button clears the menu screens without hiding them; the entries go back all the same.
            Engine.Click(Object.FindObjectOfType<TopHud>().SettingsButton.Button);
            GameRun.Find<OptionsScreen>();
            // Escape closes the options screen, and the test waits up to 5 s for it to go.
            Engine.PressKey(KeyCode.Escape);
            Assert.True(GameRun.StepUntil(() => Object.FindObjectOfType<OptionsScreen>() == null, 5f));
            AbilityMenuScreen menu = GameRun.Open<AbilityMenuScreen>(Object.FindObjectOfType<MainMenu>().AbilityMenuButton.Button);
            Engine.Step(5);
            // The menu must list exactly one ability; clicking it assigns "ability_bomb" to the
            // first slot.
            AbilityButton entry = menu.Content.GetComponentsInChildren<AbilityButton>().Single();
            Assert.True(Engine.Click(entry.Button.Button));
            Assert.Equal("ability_bomb", ShipManager.Instance.AssignedAbilities[0]);
            Assert.True(Engine.Click(menu.CloseButton));
            Engine.Step(5);
            AbilityButton button = Object.FindObjectOfType<AbilityUI>().Buttons[0];
            // After the menu is closed, the first button of the level's ability UI must carry the
            // ability that was picked in the menu.
            Assert.Equal(entry.Ability, button.Ability);
            Assert.True(GameRun.StepUntil(() => EnemyManager.Instance.GetAll().Count > 0, 10f));
            Destructible[] enemies = EnemyManager.Instance.GetAll().Select(e => e.Destructible).ToArray();
            // Each enemy's health percentage is recorded before the ability is used, to compare
            // against after one frame.
            float[] health = enemies.Select(d => d.HealthPercentage).ToArray();
            Assert.True(Engine.Click(button.Button.Button));
            Assert.Equal(AbilityState.Active, AbilityManager.Instance.GetState(button.Ability));
            Engine.Step();
            // After a single step, every enemy recorded before must have lost health.
            Assert.All(Enumerable.Range(0, enemies.Length), i => Assert.True(enemies[i].HealthPercentage < health[i]));
            Assert.True(GameRun.StepUntil(() => AbilityManager.Instance.GetState(button.Ability) == AbilityState.Cooldown, 3f));
            // During the cooldown, the ability button refuses a click.
            Assert.False(Engine.Click(button.Button.Button));
            float cooldown = AbilityManager.Instance.GetRemainingCooldown(button.Ability);
            Engine.RunFor(1f);
            // One second of running lowers the remaining cooldown by 1, to one decimal: 7.4
            // becomes 6.4.
            Assert.Equal(cooldown - 1f, AbilityManager.Instance.GetRemainingCooldown(button.Ability), 1);
            // The timer shows the remaining cooldown with one decimal and an s: 6.4 shows as
            // "6.4s".
            Assert.Equal(AbilityManager.Instance.GetRemainingCooldown(button.Ability).ToString("0.0") + "s", button.Timer.text);
        }
    }
}
