using System;
using aldetor.microfire;
using StandIn;
using Xunit;

namespace Game.Tests
{
    [Collection("GameState")]
    public class MicroFireTests : IDisposable
    {
        readonly MicroFireServer.Server server = GameRun.StartServer();

        public void Dispose()
        {
            server.Stop();
        }

        /// <summary>
        /// Boots through the host's scenes and steps frames (answers come in real time) until a session is held.
        /// </summary>
        static void BootUntilSession()
        {
            Host.Scenes.RegisterAll();
            Engine.LoadScene(Host.Scenes.First);
            StepUntil(() => MicroFireUserService.Instance.HasSessionId);
        }

        static void StepUntil(Func<bool> _done)
        {
            GameRun.StepUntil(_done, 600f, true);
        }

        [Fact]
        public void FirstBootRegistersAndNextBootLogsInWithSavedCredentials()
        {
            GameRun.StartFresh();
            BootUntilSession();
            Assert.True(MicroFireUserService.Instance.HasSessionId);
            string userId = MicroFireUserService.Instance.UserId;
            Assert.True(server.Users.ContainsKey(userId));
            // GameContext keeps the credentials that the registration gave.
            Assert.Equal(userId, aldetor.GameContext.Instance.MifroFireUser);

            GameRun.Restart();
            BootUntilSession();
            Assert.True(MicroFireUserService.Instance.HasSessionId);
            Assert.Equal(userId, MicroFireUserService.Instance.UserId);
            Assert.Single(server.Users);
            Assert.Equal(2, server.Sessions.Count);
        }

        [Fact]
        public void StaleSessionGets401AndLogsInAgain()
        {
            GameRun.StartFresh();
            BootUntilSession();
            string stale = MicroFireUserService.Instance.SessionId;
            Assert.NotNull(stale);

            // The server forgets its sessions: the next request that carries one (tracker, dev messages) is refused.
            server.Sessions.Clear();
            StepUntil(() => MicroFireUserService.Instance.HasSessionId && MicroFireUserService.Instance.SessionId != stale);
            Assert.NotEqual(stale, MicroFireUserService.Instance.SessionId);
            Assert.True(server.Sessions.ContainsKey(MicroFireUserService.Instance.SessionId));
            Assert.Single(server.Users);
        }
    }
}
