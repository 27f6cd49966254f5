using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using aldetor.microfire;
using StandIn;
using Xunit;

namespace Game.Tests
{
    [Collection("GameState")]
    public class MicroFireTests : IDisposable
    {
        readonly MicroFireServer.Server server;

        /// <summary>
        /// The server stand-in on a free port, with the game's backend host mapped onto it.
        /// </summary>
        public MicroFireTests()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new MicroFireServer.Server(port, null);
            server.Start();
            Environment.SetEnvironmentVariable("GAME_HOST_MAP", "backend-api.example=127.0.0.1:" + port);
        }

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
            Stopwatch watch = Stopwatch.StartNew();
            while (!_done() && watch.Elapsed.TotalSeconds < 20)
            {
                Engine.Step();
                Thread.Sleep(2);
            }
        }

        [Fact]
        public void FirstBootRegistersAndNextBootLogsInWithSavedCredentials()
        {
            TutorialTests.StartFresh();
            BootUntilSession();
            Assert.True(MicroFireUserService.Instance.HasSessionId);
            string userId = MicroFireUserService.Instance.UserId;
            Assert.True(server.Users.ContainsKey(userId));

            TutorialTests.Restart();
            BootUntilSession();
            Assert.True(MicroFireUserService.Instance.HasSessionId);
            Assert.Equal(userId, MicroFireUserService.Instance.UserId);
            Assert.Single(server.Users);
            Assert.Equal(2, server.Sessions.Count);
        }

        [Fact]
        public void StaleSessionGets401AndLogsInAgain()
        {
            TutorialTests.StartFresh();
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
