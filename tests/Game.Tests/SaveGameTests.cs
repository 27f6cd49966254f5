using aldetor;
using aldetor.savegame;
using StandIn;
using Xunit;

namespace Game.Tests
{
    [Collection("GameState")]
    public class SaveGameTests
    {
        [Fact]
        public void SettingAndWalletComeBackFromTheirFiles()
        {
            GameRun.StartFresh();
            Engine.RunFor(0.1f);
            Assert.False(SettingsManager.DisableDamageNumbers);
            SettingsManager.Instance.SetDisableDamageNumbers(true);
            WalletManager.Instance.AddCredits(1234);
            // The setting is stored by its delayed job after 5 s, the wallet on suspend.
            Engine.RunFor(6f);
            Engine.Pause(true);
            Engine.Pause(false);

            // A new run without an orderly exit: only what was stored comes back.
            Engine.Reset();
            GameRun.ForgetSingletons();
            Engine.RunFor(0.1f);
            Assert.True(SettingsManager.DisableDamageNumbers);
            Assert.Equal(1234, WalletManager.Instance.Credits);
            Assert.Contains(SaveGameManager.Instance.GetFileStates(), s => s.FileId == "WalletManager" && s.Hash.Length == 64);
        }

        [Fact]
        public void OlderWalletSaveIsConvertedToTheNewestKeepingItsValues()
        {
            var old = new WalletManager.SaveData_v01 { Credits = 500, Diamonds = 7, DarkMatter = 3 };
            WalletManager.SaveData_v08 current = WalletManager.ConvertSaveGame(old);

            Assert.Equal(500, current.Credits);
            Assert.Equal(7, current.Diamonds);
            Assert.Equal(3, current.DarkMatter);
            // A field that v02 added keeps its default.
            Assert.Equal(3, current.MedKits);
            Assert.Empty(current.Transactions);
        }
    }
}
