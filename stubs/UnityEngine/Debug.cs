// Stand-in for UnityEngine's Debug: messages go to the console and to Engine.LogLines; the context object is not shown (headless).
using System;
using StandIn;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object _message)
        {
            Write("", _message);
        }

        public static void LogWarning(object _message)
        {
            Write("[W] ", _message);
        }

        public static void LogWarning(object _message, Object _context)
        {
            Write("[W] ", _message);
        }

        /// <summary>
        /// Internal in this stub; Unity's LogError(object) is public.
        /// </summary>
        internal static void LogError(object _message)
        {
            Write("[E] ", _message);
        }

        public static void LogError(object _message, Object _context)
        {
            Write("[E] ", _message);
        }

        private static void Write(string _prefix, object _message)
        {
            string line = _prefix + (_message ?? "Null");
            lock (Engine.LogLines)
            {
                Engine.LogLines.Add(line);
            }
            Console.WriteLine(line);
        }
    }
}
