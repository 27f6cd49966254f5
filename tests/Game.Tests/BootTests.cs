/*
 * Boots the game on a fresh save folder and checks that it reaches the running level with a player
 * ship; 1234 credits are then added, and after a restart on the same folder a second boot must
 * show them again. The second case writes an empty SettingsManager.json into the save folder
 * before booting, and expects the boot to still reach the level with DisableDamageNumbers at
 * false.
 */
using aldetor;
using Xunit;

namespace Game.Tests
{
    [Collection("GameState")]
    public class BootTests
    {
        [Fact]
        public void BootReachesLevelAndRestartRestoresSave()
        {
            GameRun.StartFresh();
            GameRun.Boot();
            Assert.Equal(Lifecycle.LifecycleState.Level, GameRun.State());
            Assert.NotNull(LevelContext.Instance);
            Assert.NotNull(ShipManager.Instance.PlayerShip);
            // Boot went past the Facebook wait; the sign-in stand-in never logs in.
            Assert.False(FacebookManager.Instance.IsInitializing);
            Assert.False(FacebookManager.Instance.IsLoggedIn);
            WalletManager.Instance.AddCredits(1234);

            // Restart keeps the save folder that StartFresh made, so the 1234 credits can only
            // come back through what SaveGameManager.OnExit stored, since the engine and the
            // singletons are both reset.
            GameRun.Restart();
            GameRun.Boot();
            Assert.Equal(Lifecycle.LifecycleState.Level, GameRun.State());
            Assert.Equal(1234, WalletManager.Instance.Credits);
        }

        [Fact]
        public void EmptySaveFileIsDroppedAndBootReachesLevelWithDefaults()
        {
            GameRun.StartFresh();
            string folder = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "savegame");
            System.IO.Directory.CreateDirectory(folder);
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "SettingsManager.json"), "");
            GameRun.Boot();
            Assert.Equal(Lifecycle.LifecycleState.Level, GameRun.State());
            Assert.False(SettingsManager.DisableDamageNumbers);
        }
    }
}
