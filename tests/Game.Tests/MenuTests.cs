/*
 * Drives menu flows through real button clicks on the booted game: the premium dimension jump and
 * its rewards, the hangar's part and colour choice, a timed promotion in the premium shop, and the
 * daily raffle. Each test starts with StartFresh and Boot and sets up its conditions through the
 * managers, for example with PremiumSectorJump. It then clicks through the screens, which
 * GameRun.Find waits for up to the given seconds, and checks the wallet, progress and ship
 * managers. InLevel marks the return from a menu, and RaffleIcon looks for the raffle entry in the
 * notification panel.
 */
using System;
using aldetor;
using aldetor.balancing;
using aldetor.config;
using aldetor.ui;
using StandIn;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    [Collection("GameState")]
    public class MenuTests
    {
        /// <summary>
        /// The state alone is not enough; the player ship must also exist before the level counts
        /// as running.
        /// </summary>
        static bool InLevel()
        {
            return GameRun.State() == Lifecycle.LifecycleState.Level && ShipManager.Instance.PlayerShip != null;
        }

        static NotificationIconUI RaffleIcon()
        {
            // Array.Find returns null when no raffle icon is shown, which the raffle test asserts
            // before unlocking.
            NotificationIconUI[] icons = Object.FindObjectOfType<NotificationsPanelUI>().Content.GetComponentsInChildren<NotificationIconUI>();
            return Array.Find(icons, i => i.Type == NotificationsPanelUI.NotificationType.DailyRaffleNotification);
        }

        [Fact]
        public void PremiumDimensionJumpPaysRewardAndStartsAtItsSector()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            // Jumps to sector 20, so the highest sector reached becomes 20.
            GameProgressManager.Instance.PremiumSectorJump(20);
            WalletManager.Instance.AddCollectedDarkMatter(50, true);
            // Exactly the premium price in diamonds is added, so the wallet must hold 0 diamonds
            // after the jump.
            WalletManager.Instance.AddDiamonds(GlobalConfig.Instance.DDrive.PremiumCost);
            // Expected dark matter is 50 times sector 20's multiplier: a multiplier of 1.5 gives
            // 75.
            double darkMatter = 50 * SectorBalancing.Instance.GetGenericBalancing(SectorBalancingType.DarkMatterMultiplicator, 20);
            double storms = WalletManager.Instance.MissileStorm + SectorBalancing.Instance.GetGenericBalancing(SectorBalancingType.MissileStormCount, 20);

            Assert.True(Engine.Click(Object.FindObjectOfType<TopHud>().ShopButton.Button));
            Assert.True(Engine.Click(GameRun.Find<DarkMatterShopScreen>(5f).DarkMatterShop.JumpButton.Button));
            Assert.True(Engine.Click(GameRun.Find<ConfirmDimensionJumpUI>(5f).PremiumJumpButton));
            DimensionRewardScreen reward = GameRun.Find<DimensionRewardScreen>(5f);
            // Three reward pages, each given five frames before its catcher is clicked.
            for (int i = 0; i < 3; i++)
            {
                Engine.Step(5);
                Assert.True(Engine.Click(reward.ClickCatcher));
            }
            Assert.True(GameRun.StepUntil(InLevel, 10f));
            // The jump lands in sector 10 while the highest sector stays 20 and one ascension is
            // counted.
            Assert.Equal(10, GameProgressManager.Instance.CurrentSector);
            Assert.Equal(20, GameProgressManager.Instance.HighestSector);
            Assert.Equal(1, GameProgressManager.Instance.Ascensions);
            // The dark matter is compared to six decimal places, since it comes from a double
            // multiplication.
            Assert.Equal(darkMatter, WalletManager.Instance.DarkMatter, 6);
            Assert.Equal(storms, WalletManager.Instance.MissileStorm);
            Assert.Equal(0, WalletManager.Instance.Diamonds);
            Assert.True(WalletManager.Instance.Credits > 0);
        }

        [Fact]
        public void HangarStoresChosenPartAndColour()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            Assert.True(Engine.Click(Object.FindObjectOfType<TopHud>().SettingsButton.Button));
            Assert.True(Engine.Click(GameRun.Find<OptionsScreen>(5f).HangarButton));
            HangarMenu hangar = GameRun.Find<HangarMenu>(5f);
            Assert.Equal(Lifecycle.LifecycleState.Hangar, GameRun.State());
            // A short pause resumes into a new hangar.
            Engine.Pause(true);
            Engine.Pause(false);
            // Unity's overloaded == treats a destroyed object as null, so this waits until the old
            // hangar has been destroyed.
            Assert.True(GameRun.StepUntil(() => hangar == null, 5f));
            hangar = GameRun.Find<HangarMenu>(5f);
            Assert.Equal(Lifecycle.LifecycleState.Hangar, GameRun.State());

            ShipPartEntryUI falcon = Array.Find(hangar.Content.GetComponentsInChildren<ShipPartEntryUI>(), e => e.Config.Id == "cockpit_falcon");
            Assert.True(Engine.Click(falcon.Button.Button));
            Assert.True(Engine.Click(hangar.TypeSelection.ColorButton.Button));
            Engine.Step();
            ShipColorEntryUI black = Array.Find(hangar.Content.GetComponentsInChildren<ShipColorEntryUI>(), e => e.Config.Style == ShipColorStyle.Black);
            Assert.True(Engine.Click(black.Button.Button));
            // Until Accept is clicked, the chosen cockpit is not yet assigned and the default
            // stays in place.
            Assert.Equal("cockpit_default", ShipManager.Instance.GetAssignedShipPart(ShipPartType.Cockpit));

            Assert.True(Engine.Click(hangar.AcceptButton.Button));
            Assert.True(GameRun.StepUntil(InLevel, 10f));
            Assert.Equal("cockpit_falcon", ShipManager.Instance.GetAssignedShipPart(ShipPartType.Cockpit));
            Assert.Equal(ShipColorStyle.Black, ShipManager.Instance.GetAssignedColorStyle());
            // The ship in the level must carry the prefetchable object for the new cockpit.
            Assert.Contains(ShipManager.Instance.PlayerShip.GetComponentsInChildren<Prefetchable>(), p => p.Id == "part_cockpit_falcon");

            // Accept saved at once: a restart without an orderly exit keeps the choice.
            Engine.Reset();
            GameRun.ForgetSingletons();
            GameRun.Boot();
            Assert.Equal("cockpit_falcon", ShipManager.Instance.GetAssignedShipPart(ShipPartType.Cockpit));
            Assert.Equal(ShipColorStyle.Black, ShipManager.Instance.GetAssignedColorStyle());
        }

        [Fact]
        public void PromotionActivatesShowsBannerAndExchangesItem()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            // A fresh game has no active promotion; reaching sector 2 and relaunching activates
            // exactly one.
            Assert.Empty(PromotionManager.Instance.ActivePromotions);
            GameProgressManager.Instance.PremiumSectorJump(2);
            GameRun.Restart();
            GameRun.Boot();
            PromotionManager.PromotionState promo = Assert.Single(PromotionManager.Instance.ActivePromotions);
            // The promotion lasts 86400 seconds, one day, checked to whole seconds.
            Assert.Equal(86400, (promo.End - promo.Started).TotalSeconds, 0);

            Assert.True(Engine.Click(GameRun.Find<PromoNotification>(5f).Button));
            PremiumShopScreen shop = GameRun.Find<PremiumShopScreen>(5f);
            Assert.NotNull(shop.Content.GetComponentInChildren<PromoBanner>());
            PremiumShopEntryUI entry = shop.entries.Find(e => e.PremiumShopItem.Id == "crystals_550");
            Assert.True(entry.DiscountGroup.activeSelf);
            PremiumShopItemConfig bought = null;
            // The handler captures the item the entry passes on, which must be the promotion
            // variant and not the base item.
            entry.PurchaseClicked += _item => bought = _item;
            Assert.True(Engine.Click(entry.PurchaseButton));
            Assert.Equal("crystals_550_promo", bought.Id);

            // Moving the end to now makes the promotion expire, after which the banner and the
            // notification must disappear within five seconds.
            promo.End = DateTime.UtcNow;
            Assert.True(GameRun.StepUntil(() => Object.FindObjectOfType<PromoBanner>() == null && Object.FindObjectOfType<PromoNotification>() == null, 5f));
        }

        [Fact]
        public void DailyRaffleNotificationOpensMonthAndPaysTodayOnce()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            Assert.Null(RaffleIcon());
            GameProgressManager.Instance.PremiumSectorJump(GlobalConfig.Instance.DailyRaffle.UnlockSector);
            Engine.Step();
            Assert.True(Engine.Click(RaffleIcon().Button));
            DailyRaffleScreen screen = GameRun.Find<DailyRaffleScreen>(5f);
            // One entry for each day of the current local month.
            Assert.Equal(DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), screen.Content.GetComponentsInChildren<DailyRaffleEntryUI>().Length);

            Assert.True(Engine.Click(screen.TakeButton));
            PremiumRewardScreen reward = GameRun.Find<PremiumRewardScreen>(5f);
            Engine.Step(5);
            double credits = WalletManager.Instance.Credits;
            Assert.True(Engine.Click(reward.ClickCatcher));
            // The first collection pays the amount of the month's first entry.
            Assert.Equal(credits + DailyRaffleManager.Instance.GetThisMonthsList()[0].Amount, WalletManager.Instance.Credits);
            Assert.True(GameRun.StepUntil(() => ScreenController.MenuInstance.ScreenCount == 0, 5f));
            // After collecting, reaching the next sector shows no raffle icon.
            GameProgressManager.Instance.PremiumSectorJump(GlobalConfig.Instance.DailyRaffle.UnlockSector + 1);
            Engine.Step();
            Assert.Null(RaffleIcon());

            // The next day's raffle in the same level shows this month's cells once.
            typeof(DailyRaffleManager).GetField("lastTaken", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(DailyRaffleManager.Instance, DateTime.Now.AddDays(-1));
            GameProgressManager.Instance.PremiumSectorJump(GlobalConfig.Instance.DailyRaffle.UnlockSector + 2);
            Engine.Step();
            Assert.True(Engine.Click(RaffleIcon().Button));
            screen = GameRun.Find<DailyRaffleScreen>(5f);
            // Reopening still shows one entry per day of the month, so the entries are not
            // duplicated.
            Assert.Equal(DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month), screen.Content.GetComponentsInChildren<DailyRaffleEntryUI>().Length);
        }
    }
}
