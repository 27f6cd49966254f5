/*
 * Wraps the Facebook Unity SDK behind one lazily created object. Initialize starts the SDK once,
 * LogIn asks for the public_profile read permission and reports the outcome through a callback,
 * and the Track methods forward named app events with fixed parameter keys to FB.LogAppEvent.
 * Login state and the access token are read live from the SDK rather than stored, while the cached
 * user name and picture are cleared by LogOut.
 */
using System;
using System.Collections.Generic;
using aldetor.ui;
using Facebook.Unity;
using UnityEngine;

namespace aldetor {
	/// <summary>
	/// Lazily created singleton over the Facebook SDK: initialization, login and app events.
	/// </summary>
	public class FacebookManager {
		private static FacebookManager instance = null;

		private bool isInitializing = false;
		private string userName = null;
		private Sprite userImage = null;

		/// <summary>
		/// Raised when the user's name and picture have arrived after a login.
		/// </summary>
		public event Action UserDataReceived;

		private FacebookManager() {
		}

		public static FacebookManager Instance {
			get {
				if (instance == null) {
					instance = new FacebookManager();
				}
				return instance;
			}
		}

		/// <summary>
		/// True from Initialize until the SDK reports that its init has finished.
		/// </summary>
		public bool IsInitializing { get { return isInitializing; } }

		public bool IsLoggedIn { get { return FB.IsLoggedIn; } }

		/// <summary>
		/// The login token, or null when not logged in.
		/// </summary>
		public string AccessToken {
			// Reads the SDK's current token on every access, so it follows logins and logouts made
			// through the SDK directly.
			get { return FB.IsLoggedIn ? Facebook.Unity.AccessToken.CurrentAccessToken.TokenString : null; }
		}

		public bool UserDataAvailable { get { return userName != null; } }
		public string UserName { get { return userName; } }
		public Sprite UserImage { get { return userImage; } }

		public void Initialize() {
			// The flag is cleared only in the init callback, so calls made before the SDK answers
			// do nothing.
			if (FB.IsInitialized || isInitializing) {
				return;
			}
			isInitializing = true;
			FB.Init(() => {
				isInitializing = false;
			});
		}

		/// <summary>
		/// Calls back with true only when the SDK login ended logged in.
		/// </summary>
		public void LogIn(Action<bool> _callback) {
			// A cancelled login reports false even if an earlier session is still active;
			// otherwise the result is FB.IsLoggedIn at callback time, and a null callback is
			// allowed.
			FB.LogInWithReadPermissions(new List<string> { "public_profile" }, (ILoginResult _result) => {
				if (_callback != null) {
					_callback(!_result.Cancelled && FB.IsLoggedIn);
				}
			});
		}

		public void LogOut() {
			FB.LogOut();
			userName = null;
			userImage = null;
		}

		public void ActivateApp() {
			FB.ActivateApp();
		}

		public void TrackEvent(string _name, Dictionary<string, object> _parameters) {
			FB.LogAppEvent(_name, null, _parameters);
		}

		public void TrackABGroup(string _group) {
			FB.LogAppEvent("abGroup", null, new Dictionary<string, object> { { "group", _group } });
		}

		public void TrackAdView(string _context, bool _successful) {
			FB.LogAppEvent("adView", null, new Dictionary<string, object> { { "context", _context }, { "successful", _successful } });
		}

		public void TrackBetaUpgrade(bool _succeed) {
			FB.LogAppEvent("betaUpgrade", null, new Dictionary<string, object> { { "succeed", _succeed } });
		}

		public void TrackCurrencyGiven(string _context, string _currency, float _amount) {
			// The amount goes into the SDK's value-to-sum slot so it can be totalled, while
			// context and currency travel as parameters.
			FB.LogAppEvent("cur_given", _amount, new Dictionary<string, object> { { "context", _context }, { "currency", _currency } });
		}

		public void TrackCurrencySpent(string _context, string _item, string _currency, float _amount) {
			FB.LogAppEvent("cur_spent", _amount, new Dictionary<string, object> { { "context", _context }, { "item", _item }, { "currency", _currency } });
		}

		public void TrackDailyRaffle(int _day) {
			FB.LogAppEvent("dailyRaffle", null, new Dictionary<string, object> { { "day", _day } });
		}

		public void TrackPurchase(float _amount, string _currency, string _pid, bool _isSandbox) {
			// As with currency events, the amount is the summed value and the currency, product id
			// and sandbox flag are parameters.
			FB.LogAppEvent("purchase", _amount, new Dictionary<string, object> { { "currency", _currency }, { "pid", _pid }, { "sandbox", _isSandbox } });
		}

		public void TrackRating(RatingPopupScreen.RatingResult _result, int _count) {
			// The enum is sent as its name string, not its number.
			FB.LogAppEvent("rating", null, new Dictionary<string, object> { { "result", _result.ToString() }, { "count", _count } });
		}
	}
}
