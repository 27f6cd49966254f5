using System;
using StandIn;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// Starts the game: registers the scenes, loads the first one and steps frames until
    /// Application.Quit, or for as many frames as `--frames N` says; then, like a phone's system
    /// sending the game to the background, it pauses the game, which saves. The game logs to the
    /// console.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = -1;
            int frame = 0;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--frames" && i + 1 < args.Length)
                {
                    frames = int.Parse(args[++i]);
                }
            }

            Scenes.RegisterAll();
            Engine.LoadScene(Scenes.First);
            for (; frame != frames && !Engine.QuitRequested; frame++)
            {
                Engine.Step();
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
