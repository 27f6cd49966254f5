// Stand-in for UnityEngine's Application and RuntimePlatform (headless engine stand-in; settings from environment variables).
using System;
using System.IO;
using StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Application
    {
        /// <summary>GAME_DATA_PATH, or "savedata" under the working folder; the folder is created on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Directory.GetCurrentDirectory(), "savedata");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>GAME_VERSION, or "1.0.0".</summary>
        public static string version
        {
            get
            {
                string v = Environment.GetEnvironmentVariable("GAME_VERSION");
                return string.IsNullOrEmpty(v) ? "1.0.0" : v;
            }
        }

        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        public static string bundleIdentifier { get { return "com.example.spacegame"; } }

        /// <summary>Nothing is opened here: the address is logged and kept in Engine.OpenedUrls.</summary>
        public static void OpenURL(string _url)
        {
            Debug.Log("OpenURL: " + _url);
            Engine.OpenedUrls.Add(_url);
        }

        public static void Quit()
        {
            Engine.QuitRequested = true;
        }
    }
}
