/*
 * Drives the shops through their UI on a freshly booted game. Each test first sets wallet amounts
 * to exact values, then opens a screen from a HUD or menu button. It clicks entries and
 * confirmations and checks the wallet, boost and level figures that result. Where an earlier click
 * already opens a screen, GameRun.Open is passed null instead of a button.
 */
using System.Linq;
using aldetor;
using aldetor.config;
using aldetor.ui;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// All the test classes share the "GameState" collection, so xUnit runs them one after another
    /// over the same singletons.
    /// </summary>
    [Collection("GameState")]
    public class ShopTests
    {
        static void Confirm(UnityEngine.UI.Button _buy)
        {
            // The results of the clicks are not checked here. The tests read the effect from the
            // wallet after the five frames.
            Engine.Click(_buy);
            Engine.Click(GameRun.Open<ConfirmCrystalPurchaseUI>(null).BuyButton);
            Engine.Step(5);
        }

        [Fact]
        public void BoosterShopSellsItemsGiftAndOpensNotEnoughCrystals()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            WalletManager wallet = WalletManager.Instance;
            // Adds the difference so the balance becomes 35.
            wallet.AddDiamonds(35 - wallet.Diamonds);
            int medKits = wallet.MedKits, storms = wallet.MissileStorm;
            double credits = wallet.Credits;
            BoosterShopScreen shop = GameRun.Open<BoosterShopScreen>(Object.FindObjectOfType<TopHud>().BoosterShopButton.Button);
            BoosterShopEntryUI[] entries = shop.GetComponentsInChildren<BoosterShopEntryUI>();
            BoosterShopEntryUI Entry(ShopItemConfig.ShopItemType _type) => entries.First(e => e.ShopItem.ItemType == _type);
            Confirm(Entry(ShopItemConfig.ShopItemType.MedKit).Button);
            Confirm(Entry(ShopItemConfig.ShopItemType.MissileStorm).Button);
            Confirm(Entry(ShopItemConfig.ShopItemType.IdleCreditHour).Button);
            Assert.Equal(medKits + 1, wallet.MedKits);
            Assert.Equal(storms + 1, wallet.MissileStorm);
            Assert.True(wallet.Credits > credits);
            // The three purchases together use up exactly the 35 diamonds.
            Assert.Equal(0, wallet.Diamonds);

            Engine.Click(shop.GetComponentInChildren<FreeGiftShopItemUI>().BuyButton.Button);
            // The free gift adds 5 diamonds within 2 s.
            Assert.True(GameRun.StepUntil(() => wallet.Diamonds == 5, 2f));
            Engine.Click(Entry(ShopItemConfig.ShopItemType.MedKit).Button);
            // With 5 diamonds the med kit is unaffordable, so the overlay opens and the balance
            // stays at 5.
            Assert.NotNull(GameRun.Open<NotEnoughCrystalsOverlay>(null));
            Assert.Equal(5, wallet.Diamonds);
        }

        [Fact]
        public void PremiumShopListsPricesAndPurchaseFailsUnpaid()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            // With no diamonds, the first booster entry leads to the not-enough-crystals overlay,
            // whose button opens the premium shop.
            WalletManager.Instance.UseDiamonds(WalletManager.Instance.Diamonds);
            BoosterShopScreen booster = GameRun.Open<BoosterShopScreen>(Object.FindObjectOfType<TopHud>().BoosterShopButton.Button);
            Engine.Click(booster.GetComponentInChildren<BoosterShopEntryUI>().Button);
            PremiumShopScreen shop = GameRun.Open<PremiumShopScreen>(GameRun.Open<NotEnoughCrystalsOverlay>(null).Button);
            Assert.Equal(3, shop.entries.Count);
            Assert.All(shop.entries, e => Assert.Equal("0.99 USD", e.PriceLabel.text));

            // Billing answers unpaid: PurchaseFailed; even a paid answer is refused by receipt validation.
            Assert.True(Engine.Click(shop.entries[0].PurchaseButton));
            // An unpaid billing answer opens PurchaseFailedScreen, and the game stays in Level.
            GameRun.Open<PurchaseFailedScreen>(null);
            Assert.Equal(Lifecycle.LifecycleState.Level, GameRun.State());
            // Makes the next purchase complete as paid; the balance afterwards must still be 0.
            Engine.CompleteNextPurchaseForTest();
            Assert.True(Engine.Click(shop.entries[0].PurchaseButton));
            Engine.Step(10);
            Assert.Equal(0, WalletManager.Instance.Diamonds);
        }

        [Fact]
        public void DarkMatterShopSellsBoostsAndDailyOffer()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            WalletManager wallet = WalletManager.Instance;
            // Dark matter is set to 20 and diamonds to 10 before the shop opens.
            wallet.AddDarkMatter(20 - wallet.DarkMatter);
            wallet.AddDiamonds(10 - wallet.Diamonds);
            DarkMatterShopScreen shop = GameRun.Open<DarkMatterShopScreen>(Object.FindObjectOfType<TopHud>().ShopButton.Button);
            DarkMatterShopEntryUI[] slots = shop.DarkMatterShop.Slots.Select(t => t.GetComponentInChildren<DarkMatterShopEntryUI>()).ToArray();
            Assert.Equal(6, slots.Count(e => e != null));
            Assert.DoesNotContain(BoostManager.Instance.GetShopList(), e => e.Type == BoostType.DarkMatterDropInc);
            // Slot indices follow the boost shop list, so the index found here picks the matching
            // UI entry.
            int slot = BoostManager.Instance.GetShopList().FindIndex(e => e.Type == BoostType.MachineGunDamageInc);
            PermanentBoostShopEntry bought = BoostManager.Instance.GetShopList()[slot];
            Assert.True(Engine.Click(slots[slot].Button));
            // A second tap on the fading entry buys nothing.
            Engine.Step();
            Engine.Click(slots[slot].Button);
            // 20 minus 10 shows that one purchase was made, and the second tap was ignored. The
            // boosted value is 1 + 0.1 for one level.
            Assert.Equal(10, wallet.DarkMatter);
            Assert.Equal(1.1, BoostManager.Instance.GetBoostedValue(BoostQueryType.MachineGunDamage), 6);
            // Within 2 s the bought slot shows a new entry, and the shop list holds a new offer
            // there.
            Assert.True(GameRun.StepUntil(() => shop.DarkMatterShop.Slots[slot].GetComponentInChildren<DarkMatterShopEntryUI>() != slots[slot], 2f));
            Assert.NotSame(bought, BoostManager.Instance.GetShopList()[slot]);

            DarkMatterOfferUI offer = shop.GetComponentInChildren<DarkMatterOfferUI>();
            Engine.Click(offer.BuyButton);
            Engine.Click(GameRun.Open<ConfirmCrystalPurchaseUI>(null).BuyButton);
            Assert.True(wallet.DarkMatter > 0);
            // The daily offer costs all 10 diamonds and gives dark matter.
            Assert.Equal(0, wallet.Diamonds);
            wallet.AddDiamonds(10);
            Engine.Step(5);
            Engine.Click(offer.BuyButton);
            // A second purchase of the offer opens NoMorePurchasesOverlay and leaves the diamonds
            // at 10.
            Assert.NotNull(GameRun.Open<NoMorePurchasesOverlay>(null));
            Assert.Equal(10, wallet.Diamonds);
        }

        [Fact]
        public void PackBannersShowTheirAmountsAndPurchaseAnswersUnpaid()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            GameProgressManager.Instance.PremiumSectorJump(3);
            // Reaches sector 3 and ascends; the promotion check follows, as the level runs it at
            // its start.
            GameProgressManager.Instance.Ascend();
            // As the level does at its start.
            PromotionManager.Instance.CheckActivePromotion();
            TopHud hud = Object.FindObjectOfType<TopHud>();
            BoosterShopScreen booster = GameRun.Open<BoosterShopScreen>(hud.BoosterShopButton.Button);
            StarterPack starter = booster.Content.GetComponentInChildren<StarterPack>();
            Assert.Equal(new[] { "100", "3", "3" }, new[] { starter.CrystalAmount, starter.MissileStormAmount, starter.RepairKitAmount }.Select(t => t.Text.text));
            Assert.True(Engine.Click(booster.ClickCatcher));
            Engine.Step(10);

            double darkMatter = WalletManager.Instance.DarkMatter;
            DarkMatterPack pack = GameRun.Open<DarkMatterShopScreen>(hud.ShopButton.Button).GetComponentInChildren<DarkMatterPack>();
            // The pack label shows the wallet's package amount 1 in the game's number format.
            Assert.Equal(aldetor.util.GameUtil.DoubleToFormatedString(WalletManager.Instance.GetDarkMatterPackageAmount(1), false), pack.DarkMatterAmount.text);
            Assert.True(Engine.Click(pack.BuyButton));
            Assert.NotNull(GameRun.Find<PurchaseFailedScreen>(5f));
            // The purchase fails, and dark matter stays unchanged.
            Assert.Equal(darkMatter, WalletManager.Instance.DarkMatter);
        }

        [Fact]
        public void UpgradeSpendsCreditsAndRaisesLevel()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            UpgradeMenuScreen screen = GameRun.Open<UpgradeMenuScreen>(Object.FindObjectOfType<MainMenu>().UpgradeButton.Button);
            UpgradePropertyEntryUI entry = screen.Content.GetComponentInChildren<UpgradePropertyEntryUI>();
            ShipPropertyType type = ShipPropertyType.Missile;
            int level = ShipManager.Instance.GetLevel(type);
            // Selects the ×5 multiplier, so one click buys five levels.
            Engine.Click(screen.Multiplicator.Button5.Button);
            // Sets credits to the cost of five levels plus 1, so exactly 1 credit is left after
            // the upgrade.
            WalletManager.Instance.AddCredits(ShipManager.Instance.GetShipPropertyUpgradeCost(type, 5) + 1 - WalletManager.Instance.Credits);
            Engine.Step();
            Assert.True(Engine.Click(entry.UpgradeButton));
            Assert.Equal(level + 5, ShipManager.Instance.GetLevel(type));
            Assert.Equal(1, WalletManager.Instance.Credits, 3);
            Engine.Step();
            // With 1 credit the button does not take the click. Invoking onClick directly below
            // must still change neither credits nor level.
            Assert.False(Engine.Click(entry.UpgradeButton));
            entry.UpgradeButton.onClick.Invoke();
            Assert.Equal(1, WalletManager.Instance.Credits, 3);
            Assert.Equal(level + 5, ShipManager.Instance.GetLevel(type));
        }
    }
}
