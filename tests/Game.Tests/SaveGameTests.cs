using System;
using System.IO;
using System.Reflection;
using aldetor;
using aldetor.savegame;
using StandIn;
using Xunit;

namespace Game.Tests
{
    [Collection("GameState")]
    public class SaveGameTests
    {
        /// <summary>
        /// A new run of the game: no live objects, and the lazy singletons are built anew from the files.
        /// </summary>
        static void restart()
        {
            Engine.Reset();
            foreach (Type t in new[] { typeof(SaveGameManager), typeof(GameContext), typeof(SettingsManager), typeof(WalletManager) })
            {
                t.GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            }
        }

        [Fact]
        public void SettingAndWalletComeBackFromTheirFiles()
        {
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "savegame-test-" + Guid.NewGuid()));
            restart();
            Engine.RunFor(0.1f);
            Assert.False(SettingsManager.DisableDamageNumbers);
            SettingsManager.Instance.SetDisableDamageNumbers(true);
            WalletManager.Instance.AddCredits(1234);
            // The setting is stored by its delayed job after 5 s, the wallet on suspend.
            Engine.RunFor(6f);
            Engine.Pause(true);
            Engine.Pause(false);

            restart();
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
