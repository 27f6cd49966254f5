using aldetor;
using aldetor.ui;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("GameState")]
    public class ShopTests
    {
        static T Open<T>(UnityEngine.UI.Button _button) where T : Object
        {
            Assert.True(Engine.Click(_button));
            Assert.True(GameRun.StepUntil(() => Object.FindObjectOfType<T>() != null, 5f));
            Engine.Step(10);
            return Object.FindObjectOfType<T>();
        }

        [Fact]
        public void UpgradeSpendsCreditsAndRaisesLevel()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            UpgradeMenuScreen screen = Open<UpgradeMenuScreen>(Object.FindObjectOfType<MainMenu>().UpgradeButton.Button);
            UpgradePropertyEntryUI entry = screen.Content.GetComponentInChildren<UpgradePropertyEntryUI>();
            ShipPropertyType type = (ShipPropertyType)typeof(UpgradePropertyEntryUI).GetField("type", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(entry);
            int level = ShipManager.Instance.GetLevel(type);
            Engine.Click(screen.Multiplicator.Button5.Button);
            double cost = ShipManager.Instance.GetShipPropertyUpgradeCost(type, 5);
            WalletManager.Instance.AddCredits(cost + 1 - WalletManager.Instance.Credits);
            Engine.Step();
            Assert.True(Engine.Click(entry.UpgradeButton));
            Assert.Equal(level + 5, ShipManager.Instance.GetLevel(type));
            Assert.Equal(1, WalletManager.Instance.Credits, 3);
            Engine.Step();
            Assert.False(Engine.Click(entry.UpgradeButton));
            ShipManager.Instance.UpgradeShipProperty(type, 5);
            Assert.Equal(level + 5, ShipManager.Instance.GetLevel(type));
        }
    }
}
