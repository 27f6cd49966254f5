using System;
using StandIn;

namespace Host
{
    /// <summary>
    /// Starts the game: registers the scenes, loads the first one and steps frames until
    /// Application.Quit, or for as many frames as `--frames N` says. The game logs to the console.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = -1;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--frames" && i + 1 < args.Length)
                {
                    frames = int.Parse(args[++i]);
                }
            }

            Scenes.RegisterAll();
            Engine.LoadScene(Scenes.First);
            for (int frame = 0; frame != frames && !Engine.QuitRequested; frame++)
            {
                Engine.Step();
            }
            return 0;
        }
    }
}
