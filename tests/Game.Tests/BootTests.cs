using System.Reflection;
using aldetor;
using StandIn;
using Xunit;

namespace Game.Tests
{
    [Collection("GameState")]
    public class BootTests
    {
        /// <summary>
        /// Starts the game through the host's own scenes and steps until the level runs.
        /// </summary>
        static void Boot()
        {
            Host.Scenes.RegisterAll();
            Engine.LoadScene(Host.Scenes.First);
            for (int i = 0; i < 600 && ShipManager.Instance.PlayerShip == null; i++)
            {
                Engine.Step();
            }
        }

        static Lifecycle.LifecycleState State()
        {
            FieldInfo state = typeof(Lifecycle).GetField("state", BindingFlags.Instance | BindingFlags.NonPublic);
            return (Lifecycle.LifecycleState)state.GetValue(Lifecycle.Instance);
        }

        [Fact]
        public void BootReachesLevelAndRestartRestoresSave()
        {
            TutorialTests.StartFresh();
            Boot();
            Assert.Equal(Lifecycle.LifecycleState.Level, State());
            Assert.NotNull(LevelContext.Instance);
            Assert.NotNull(ShipManager.Instance.PlayerShip);
            WalletManager.Instance.AddCredits(1234);

            TutorialTests.Restart();
            Boot();
            Assert.Equal(Lifecycle.LifecycleState.Level, State());
            Assert.Equal(1234, WalletManager.Instance.Credits);
        }
    }
}
