/*
 * Drives whole-app flows: options kept across restarts, the exit dialog on escape, idle rewards
 * after an absence, notifications on suspend, the changelog gate, the rating popup after a boss
 * win, and the one-time tutorial. Each test begins with StartFresh and Boot. It then relaunches,
 * either with GameRun.Restart or with Engine.Reset plus ForgetSingletons, to check what was saved.
 * The active scene name and the Lifecycle state show how far booting has got. Private fields that
 * have no public accessor are read by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using aldetor;
using aldetor.ui;
using aldetor.util;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("GameState")]
    public class LifecycleTests
    {
        /// <summary>
        /// Reads a parameter from the private values dictionary of the MainMixer asset. The
        /// dictionary indexer throws KeyNotFoundException if that parameter was never set.
        /// </summary>
        static float Mixer(string _name)
        {
            object values = typeof(UnityEngine.Audio.AudioMixer).GetField("values", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(Resources.Load<UnityEngine.Audio.AudioMixer>("MainMixer"));
            return ((Dictionary<string, float>)values)[_name];
        }

        [Fact]
        public void OptionsAreStoredAndLinksOpen()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            Engine.Click(Object.FindObjectOfType<TopHud>().SettingsButton.Button);
            OptionsScreen options = GameRun.Find<OptionsScreen>();
            // Slider and toggle values are assigned directly, with no clicks, so the test relies
            // on the options screen reacting to value changes.
            options.MusicSlider.value = 0.25f;
            options.SfxSlider.value = 0.5f;
            options.DisableDamageNumbersToggle.isOn = true;
            options.PreventSleepMode.isOn = true;
            Assert.True(Engine.Click(options.MusicTracks.Config[1].Button));
            // The linear slider value must reach the mixer converted to decibels through
            // GameUtil.LinearToDb.
            Assert.Equal(GameUtil.LinearToDb(0.25f), Mixer("MusicVolume"));
            Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
            Engine.Click(options.SupportButton);
            Assert.StartsWith("mailto:support@", Engine.OpenedUrls.Last());
            double diamonds = WalletManager.Instance.Diamonds;
            Engine.Click(options.FacebookLikeButton);
            // Each frame clicks the reward screen's catcher if that screen exists; ?. passes null
            // when it does not. The loop ends once the opened link is the social page.
            Assert.True(GameRun.StepUntil(() =>
            {
                Engine.Click(Object.FindObjectOfType<PremiumRewardScreen>()?.ClickCatcher);
                return Engine.OpenedUrls.Last().Contains("facebook");
            }, 20f));
            // The like reward is exactly 25 diamonds.
            Assert.Equal(diamonds + 25, WalletManager.Instance.Diamonds);

            GameRun.Restart();
            GameRun.Boot();
            Assert.Equal(0.25f, SettingsManager.Instance.MusicVolume);
            Assert.Equal(0.5f, SettingsManager.Instance.SFXVolume);
            // After the relaunch the stored SFX volume must also be applied to the mixer, not only
            // kept in the settings.
            Assert.Equal(GameUtil.LinearToDb(0.5f), Mixer("SFXVolume"));
            Assert.True(SettingsManager.DisableDamageNumbers);
            Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
            Assert.Equal(options.MusicTracks.Config[1].Music.Id, SettingsManager.Instance.CurrentBackgroundMusicId);
        }

        [Fact]
        public void EscapeAsksBeforeExit()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            WalletManager.Instance.AddCredits(77);
            Engine.PressKey(KeyCode.Escape);
            ExitGameScreen exit = GameRun.Find<ExitGameScreen>();
            // A time factor of 0 means the game is paused while the exit dialog is open.
            Assert.Equal(0f, TimeManager.Instance.TimeFactor);
            Engine.Click(exit.NoButton);
            // Two frames give the dialog time to close before it is searched for.
            Engine.Step(2);
            Assert.Null(Object.FindObjectOfType<ExitGameScreen>());
            Assert.Equal(1f, TimeManager.Instance.TimeFactor);

            Engine.PressKey(KeyCode.Escape);
            double credits = WalletManager.Instance.Credits;
            Engine.Click(GameRun.Find<ExitGameScreen>().YesButton);
            Assert.True(Engine.QuitRequested);
            // The engine is reset and the singletons dropped without an orderly shutdown. Equal
            // credits after Boot show that the amount, including the 77 added, survived the quit.
            Engine.Reset();
            GameRun.ForgetSingletons();
            GameRun.Boot();
            Assert.Equal(credits, WalletManager.Instance.Credits);
        }

        static string Scene()
        {
            return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        }

        [Fact]
        public void IdleRewardAtBootPaysTripleAfterAd()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            // The jump to sector 3 happens before the relaunch; the idle reward at boot is then
            // required to be positive.
            GameProgressManager.Instance.PremiumSectorJump(3);
            GameRun.Restart();
            // Boots through the first registered scene, as a real launch does, instead of through
            // GameRun.Boot, so the idle reward scene is shown first.
            Host.Scenes.RegisterAll();
            Engine.LoadScene(Host.Scenes.First);
            IdleRewardScreen idle = GameRun.Find<IdleRewardScreen>();
            Assert.Equal("idleReward", Scene());
            Assert.True(GameRun.StepUntil(() => idle.ViewAdButton.interactable, 5f));
            // idleMoney is private and is read to work out the expected payout.
            double money = (double)typeof(IdleRewardScreen).GetField("idleMoney", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(idle);
            Assert.True(money > 0);
            Engine.Click(idle.ViewAdButton);
            Engine.Step(3);
            double credits = WalletManager.Instance.Credits;
            Engine.Click(idle.TakeButton);
            // After the ad, taking pays three times idleMoney: 120 idle money adds 360. The
            // comparison uses three decimal places because the amounts are doubles.
            Assert.Equal(credits + 3 * money, WalletManager.Instance.Credits, 3);
            Assert.True(GameRun.StepUntil(() => GameRun.State() == Lifecycle.LifecycleState.Level && Scene() == "main", 10f));
        }

        [Fact]
        public void SuspendSchedulesNotificationsAndLongAbsenceGivesIdleReward()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            // Registers for notifications before pausing, so the suspend writes its scheduling
            // line to the log.
            NotificationUtil.RegisterForNoticiations();
            Engine.Pause(true);
            Assert.Equal(Lifecycle.LifecycleState.Suspended, GameRun.State());
            Assert.Contains(Engine.LogLines, l => l.StartsWith("Notifications: scheduled 2"));
            // A 60-second absence resumes straight into the level in the main scene.
            Engine.PassRealTime(60f);
            Engine.Pause(false);
            Engine.Step(2);
            Assert.Equal(Lifecycle.LifecycleState.Level, GameRun.State());
            Assert.Equal("main", Scene());

            Engine.Pause(true);
            // An hour away leads through clearScene to the idle reward scene.
            Engine.PassRealTime(3600f);
            Engine.Pause(false);
            Assert.True(GameRun.StepUntil(() => Scene() == "clearScene", 2f));
            Assert.True(GameRun.StepUntil(() => Scene() == "idleReward", 2f));
            // The recorded suspend time must lie 3600 seconds back; precision 0 rounds the
            // comparison to whole seconds.
            Assert.Equal(3600, GameContext.Instance.IdleSuspendtime.GetSecondsTillNow(), 0);
            Engine.Reset();
            GameRun.ForgetSingletons();
            Assert.True((System.DateTime.UtcNow - GameContext.Instance.IdleSuspendtime.GetTimestamp()).TotalMinutes < 1);
        }

        [Fact]
        public void ChangelogShownOnceOnNewVersionAndBootWaits()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            GameRun.Restart();
            // The version variable is set so boot sees a new version; finally clears it even when
            // an assertion fails, so later tests boot without it.
            System.Environment.SetEnvironmentVariable("GAME_VERSION", "1.1.0");
            try
            {
                Host.Scenes.RegisterAll();
                Engine.LoadScene(Host.Scenes.First);
                ChangelogScreen changelog = GameRun.Find<ChangelogScreen>();
                // Five seconds pass with the state still None, which shows boot is held by the
                // changelog until OK is clicked.
                Engine.RunFor(5f);
                Assert.Equal(Lifecycle.LifecycleState.None, GameRun.State());
                Engine.Click(changelog.OKButton);
                Assert.True(GameRun.StepUntil(() => GameRun.State() == Lifecycle.LifecycleState.Level, 10f));

                // A second boot with the same version must reach the level without the changelog.
                GameRun.Restart();
                GameRun.Boot();
                Assert.Equal(Lifecycle.LifecycleState.Level, GameRun.State());
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("GAME_VERSION", null);
            }
        }

        /// <summary>
        /// Sector 12 with 15 upgrade levels bought; after its waves the boss comes, is run from, fought again from the
        /// boss button and beaten by taps; the rating popup answered one way.
        /// </summary>
        static void RateAfterBossWin(System.Func<RatingPopupScreen, UnityEngine.UI.Button> _answer, System.Func<IScreen, UnityEngine.UI.Button> _second)
        {
            GameRun.StartFresh();
            GameRun.Boot();
            GameProgressManager.Instance.PremiumSectorJump(12);
            WalletManager.Instance.AddCredits(ShipManager.Instance.GetShipPropertyUpgradeCost(15));
            foreach (ShipPropertyType type in new[] { ShipPropertyType.MachineGun, ShipPropertyType.Missile, ShipPropertyType.Hull, ShipPropertyType.Abilities })
            {
                ShipManager.Instance.UpgradeShipProperty(type, 15);
            }
            GameProgressUI ui = Object.FindObjectOfType<GameProgressUI>();
            // The exit button appears once the boss fight has started.
            Assert.True(GameRun.StepUntil(() => ui.ExitBossButton.gameObject.activeInHierarchy, 60f));
            Assert.True(Engine.Click(ui.ExitBossButton));
            Assert.True(GameRun.StepUntil(() => ui.FightBossButton.gameObject.activeInHierarchy, 20f));
            Assert.True(Engine.Click(ui.FightBossButton));
            RatingPopupScreen popup = null;
            int frame = 0;
            Assert.True(GameRun.StepUntil(() =>
            {
                Enemy boss = EnemyManager.Instance.GetByName("Boss(Clone)");
                // Because of short-circuiting, the boss is tapped on every second frame in which
                // it exists, until the rating popup appears.
                if (boss != null && ++frame % 2 == 0)
                {
                    GameRun.Tap(boss.Position);
                }
                return (popup = Object.FindObjectOfType<RatingPopupScreen>()) != null;
            }, 60f));
            // 1.5 seconds pass before the answer is clicked.
            Engine.RunFor(1.5f);
            Engine.Click(_answer(popup));
            if (_second != null)
            {
                IScreen second = null;
                // ?? tries the yes screen first and then the no screen; the cast to IScreen lets
                // both results share one variable.
                Assert.True(GameRun.StepUntil(() => (second = Object.FindObjectOfType<RatingYesScreen>() ?? (IScreen)Object.FindObjectOfType<RatingNoScreen>()) != null, 5f));
                Engine.Click(_second(second));
            }
            // The game must move on to sector 13, with the popup counted once and not due again.
            Assert.True(GameRun.StepUntil(() => GameProgressManager.Instance.CurrentSector == 13, 20f));
            Assert.Equal(1, GameContext.Instance.RatingPopupShownCount);
            Assert.False(GameContext.Instance.ShouldShowRatingPopup);
        }

        [Fact]
        public void RatingPopupAfterBossWinRatesMailsOrAsksLater()
        {
            // Each call starts a fresh game, so every answer is checked from the same starting
            // point.
            RateAfterBossWin(p => p.YesButton, s => ((RatingYesScreen)s).RateButton);
            Assert.Equal("market://details?id=com.example.spacegame", Engine.OpenedUrls.Last());
            RateAfterBossWin(p => p.NoButton, s => ((RatingNoScreen)s).SupportButton);
            Assert.StartsWith("mailto:", Engine.OpenedUrls.Last());
            RateAfterBossWin(p => p.ClickCatcher, null);
            // Closing the popup through its catcher must open no link at all. This check relies on
            // the fresh start clearing the links opened in earlier runs.
            Assert.Empty(Engine.OpenedUrls);
            // The shown count and the no-show flag stay the same after a relaunch.
            GameRun.Restart();
            Assert.Equal(1, GameContext.Instance.RatingPopupShownCount);
            Assert.False(GameContext.Instance.ShouldShowRatingPopup);
        }

        [Fact]
        public void TutorialRunsOnceAndGatesButtons()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            // A fresh game opens with the tutorial popup.
            Assert.True(Engine.Click(GameRun.Find<TutorialPopup>().ClickButton));
            Engine.Step(2);
            Assert.Null(Object.FindObjectOfType<TutorialPopup>());
            Engine.Click(Object.FindObjectOfType<TopHud>().SettingsButton.Button);
            Engine.Step(10);
            // While the tutorial runs, the settings button does not open the options screen, even
            // after ten frames.
            Assert.Null(Object.FindObjectOfType<OptionsScreen>());
            Engine.Click(Object.FindObjectOfType<MainMenu>().UpgradeButton.Button);
            Assert.NotNull(GameRun.Find<UpgradeMenuScreen>());
            Assert.True(TutorialManager.Instance.IsButtonAllowed("BACK_BUTTON"));
            Assert.True(TutorialManager.Instance.ExistsTutorialKey("ENABLED_CRYSTAL_UI"));

            GameRun.Restart();
            GameRun.Boot();
            // After a relaunch no tutorial popup appears within three seconds.
            Engine.RunFor(3f);
            Assert.Null(Object.FindObjectOfType<TutorialPopup>());
        }
    }
}
