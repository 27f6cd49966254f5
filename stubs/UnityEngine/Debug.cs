// Stand-in for UnityEngine's Debug: messages go to the console and to Engine.LogLines (headless engine stand-in).
using System;
using StandIn;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object _message)
        {
            Write("", _message, null);
        }

        public static void LogWarning(object _message)
        {
            Write("[W] ", _message, null);
        }

        public static void LogWarning(object _message, Object _context)
        {
            Write("[W] ", _message, _context);
        }

        public static void LogError(object _message)
        {
            Write("[E] ", _message, null);
        }

        public static void LogError(object _message, Object _context)
        {
            Write("[E] ", _message, _context);
        }

        private static void Write(string _prefix, object _message, Object _context)
        {
            string line = _prefix + (_message ?? "Null") + ((object)_context != null ? " (" + _context.name + ")" : "");
            lock (Engine.LogLines)
            {
                Engine.LogLines.Add(line);
            }
            Console.WriteLine(line);
        }
    }
}
