using System;
using System.Net;
using System.Net.Sockets;
using aldetor;
using aldetor.statemachine;
using StandIn;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// Starts the game: registers the scenes, loads the first one and steps frames until
    /// Application.Quit, or for as many frames as `--frames N` says; then, like a phone's system
    /// sending the game to the background, it pauses the game, which saves. With `--away S` it is
    /// first left in the background for S seconds and resumed, and runs N frames more. The game logs
    /// to the console. Unless GAME_HOST_MAP names the server, the game server stand-in runs in this process.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = -1;
            int frame = 0;
            float away = 0f;
            string serverData = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--frames" && i + 1 < args.Length)
                {
                    frames = int.Parse(args[++i]);
                }
                else if (args[i] == "--away" && i + 1 < args.Length)
                {
                    away = float.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture);
                }
                else if (args[i] == "--data" && i + 1 < args.Length)
                {
                    serverData = args[++i];
                }
            }

            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_HOST_MAP")))
            {
                StartServer(serverData);
            }
            Scenes.RegisterAll();
            Engine.LoadScene(Scenes.First);
            for (; frame != frames && !Engine.QuitRequested; frame++)
            {
                Engine.Step();
            }
            if (away > 0f && !Engine.QuitRequested)
            {
                Engine.Pause(true);
                Engine.PassRealTime(away);
                Engine.Pause(false);
                for (int i = 0; i != frames && !Engine.QuitRequested; i++, frame++)
                {
                    Engine.Step();
                }
            }
            if (!Engine.QuitRequested)
            {
                Engine.Pause(true);
            }
            Console.WriteLine("host: stopped after " + frame + " frames in scene " + SceneManager.GetActiveScene().name);
            Console.WriteLine("host: level " + (UnityEngine.Object.FindObjectOfType<LevelContext>() ? "running" : "not running")
                + ", player ship " + (UnityEngine.Object.FindObjectOfType<PlayerShip>() ? "present" : "absent")
                + ", wave group " + (UnityEngine.Object.FindObjectOfType<CommandGroup>()?.name ?? "none"));
            return 0;
        }

        /// <summary>
        /// The game server stand-in, in this process on a free port, with its data file (--data), and the game's
        /// backend and asset hosts mapped onto it.
        /// </summary>
        static void StartServer(string _dataFile)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            new MicroFireServer.Server(port, _dataFile).Start();
            Environment.SetEnvironmentVariable("GAME_HOST_MAP", "backend-api.example=127.0.0.1:" + port + ",assets.example=127.0.0.1:" + port);
            Console.WriteLine("host: game server stand-in on 127.0.0.1:" + port);
        }
    }
}
