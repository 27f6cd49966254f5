using System;
using StandIn;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// Starts the game: registers the scenes, loads the first one and steps frames until
    /// Application.Quit, or for as many frames as `--frames N` says; then, like a phone's system
    /// sending the game to the background, it pauses the game, which saves. With `--away S` it is
    /// first left in the background for S seconds and resumed, and runs N frames more. The game logs
    /// to the console.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = -1;
            int frame = 0;
            float away = 0f;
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
            return 0;
        }
    }
}
