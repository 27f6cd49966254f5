using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using aldetor;
using StandIn;

namespace Game.Tests
{
    /// <summary>
    /// Starts, steps and restarts the game as the host does, for the tests (all tests share one engine, so they run in
    /// the "GameState" collection, one at a time).
    /// </summary>
    internal static class GameRun
    {
        /// <summary>A fresh engine, fresh singletons and a fresh save folder.</summary>
        internal static void StartFresh()
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", dir);
            Engine.Reset();
            ForgetSingletons();
        }

        /// <summary>What a restart does to the game's lazy singletons (made again on next use) and static flags (cleared).</summary>
        internal static void ForgetSingletons()
        {
            foreach (Type type in typeof(Lifecycle).Assembly.GetTypes())
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    if (field.FieldType == type && !type.IsValueType && !field.IsInitOnly && !type.IsGenericTypeDefinition)
                    {
                        field.SetValue(null, null);
                    }
                    else if (field.FieldType.IsPrimitive && !field.IsInitOnly && !field.IsLiteral && !type.IsGenericTypeDefinition)
                    {
                        field.SetValue(null, Activator.CreateInstance(field.FieldType));
                    }
                }
            }
        }

        /// <summary>Stores everything as an orderly exit does, then starts again on the same save folder.</summary>
        internal static void Restart()
        {
            aldetor.savegame.SaveGameManager.Instance.OnExit();
            Engine.Reset();
            ForgetSingletons();
        }

        /// <summary>Starts the game through the host's own scenes and steps until the level runs with its ship.</summary>
        internal static void Boot()
        {
            Host.Scenes.RegisterAll();
            Engine.LoadScene(Host.Scenes.First);
            StepUntil(() => State() == Lifecycle.LifecycleState.Level && ShipManager.Instance.PlayerShip != null, 60f);
        }

        internal static Lifecycle.LifecycleState State()
        {
            FieldInfo state = typeof(Lifecycle).GetField("state", BindingFlags.Instance | BindingFlags.NonPublic);
            return Lifecycle.Instance == null ? Lifecycle.LifecycleState.None : (Lifecycle.LifecycleState)state.GetValue(Lifecycle.Instance);
        }

        /// <summary>Steps frames until the condition holds or the game time runs out; true when it holds.</summary>
        internal static bool StepUntil(Func<bool> _done, float _gameSeconds = 30f, bool _realTime = false)
        {
            Stopwatch watch = Stopwatch.StartNew();
            int frames = (int)Math.Ceiling(_gameSeconds / Engine.FrameTime);
            for (int i = 0; i < frames && !_done(); i++)
            {
                Engine.Step();
                if (_realTime)
                {
                    // Answers of the server stand-in come in real time.
                    Thread.Sleep(2);
                    if (watch.Elapsed.TotalSeconds > 20)
                    {
                        break;
                    }
                }
            }
            return _done();
        }

        /// <summary>A finger put down on the screen where the world point is seen, for the next frame.</summary>
        internal static void Tap(UnityEngine.Vector3 _world)
        {
            UnityEngine.Vector3 p = UnityEngine.Object.FindObjectOfType<UnityEngine.Camera>().WorldToScreenPoint(_world);
            Engine.Touches.Add(new UnityEngine.Touch { position = new UnityEngine.Vector2(p.x, p.y), phase = UnityEngine.TouchPhase.Began });
        }

        /// <summary>Steps until an object of the type is live (an opened screen, say), lets it settle a frame, returns it.</summary>
        internal static T Find<T>(float _gameSeconds = 10f, bool _realTime = false) where T : UnityEngine.Object
        {
            Xunit.Assert.True(StepUntil(() => UnityEngine.Object.FindObjectOfType<T>() != null, _gameSeconds, _realTime), typeof(T).Name);
            Engine.Step();
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        /// <summary>Clicks the button (null: none) and returns the screen it opens once that has faded in.</summary>
        internal static T Open<T>(UnityEngine.UI.Button _button) where T : UnityEngine.Object
        {
            Xunit.Assert.True(_button == null || Engine.Click(_button));
            T found = Find<T>(5f);
            Engine.Step(9);
            return found;
        }

        /// <summary>Starts the game server stand-in on a free port and maps the game's backend host onto it.</summary>
        internal static MicroFireServer.Server StartServer(string _dataFile = null)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            MicroFireServer.Server server = new MicroFireServer.Server(port, _dataFile);
            server.Start();
            Environment.SetEnvironmentVariable("GAME_HOST_MAP", "backend-api.example=127.0.0.1:" + port + ",assets.example=127.0.0.1:" + port);
            return server;
        }
    }
}
