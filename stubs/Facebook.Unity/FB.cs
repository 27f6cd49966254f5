// Stand-in for the Facebook.Unity SDK's FB class: initializes, is never logged in, a login answers cancelled.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    /// <summary>The SDK's entry point, without a network or an account behind it.</summary>
    public static class FB
    {
        public static bool IsInitialized { get; internal set; }

        /// <summary>No account can sign in here.</summary>
        public static bool IsLoggedIn { get { return false; } }

        public static void Init(Action _onInitComplete)
        {
            IsInitialized = true;
            if (_onInitComplete != null)
            {
                _onInitComplete();
            }
        }

        public static void LogInWithReadPermissions(IEnumerable<string> _permissions, Action<ILoginResult> _callback)
        {
            if (_callback != null)
            {
                _callback(new LoginResult());
            }
        }

        public static void LogOut()
        {
        }

        public static void ActivateApp()
        {
            UnityEngine.Debug.Log("FB: app activated");
        }

        /// <summary>Logs the app event.</summary>
        public static void LogAppEvent(string _logEvent, float? _valueToSum = null, Dictionary<string, object> _parameters = null)
        {
            string parameters = _parameters == null ? "" : string.Join(", ", _parameters.Select(p => p.Key + "=" + p.Value));
            UnityEngine.Debug.Log("FB app event: " + _logEvent + (_valueToSum.HasValue ? " " + _valueToSum.Value : "") + " {" + parameters + "}");
        }

        private class LoginResult : ILoginResult
        {
            public bool Cancelled { get { return true; } }
        }
    }

    /// <summary>The answer to a login.</summary>
    public interface ILoginResult
    {
        bool Cancelled { get; }
    }

    /// <summary>The signed-in user's token; there is none here.</summary>
    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get { return null; } }

        public string TokenString { get; private set; }
    }
}
