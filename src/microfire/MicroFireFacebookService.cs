/*
 * Links or unlinks the session's account with Facebook through the server and reports the outcome
 * to a stored callback. Each call helper clears its field before invoking it, so a callback runs
 * at most once, and a new request replaces a callback still waiting. For connect, code 0 means
 * success. Code 1 means another user holds the account, and that user's savegame meta is then
 * fetched to build a ConflictingUser. A 401 invalidates the session and reports failure.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.microfire
{
	public class MicroFireFacebookService
	{
		private static MicroFireFacebookService instance;

		/// <summary>
		/// Holds one pending connect callback; a second ConnectWithFacebook overwrites it.
		/// </summary>
		private Action<bool, MicroFireFacebookService.ConflictingUser> fbConnectCallback;

		public static MicroFireFacebookService Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new MicroFireFacebookService();
				}
				return instance;
			}
		}

		private void callFbConnectCallback(bool _succeeded, ConflictingUser _conflictingUser)
		{
			if (fbConnectCallback != null)
			{
				// Cleared before invoking, so a callback that starts a new connect keeps its new
				// callback.
				Action<bool, ConflictingUser> cb = fbConnectCallback;
				fbConnectCallback = null;
				cb(_succeeded, _conflictingUser);
			}
		}

		public void ConnectWithFacebook(Action<bool, ConflictingUser> _callback)
		{
			fbConnectCallback = _callback;

			// Without a session the callback fails at once, before this method returns.
			if (!MicroFireUserService.Instance.HasSessionId)
			{
				callFbConnectCallback(false, null);
				return;
			}

			Dictionary<string, string> parameters = new Dictionary<string, string> ();
			parameters.Add("action", "connect");
			parameters.Add("sessionId", MicroFireUserService.Instance.SessionId);
			parameters.Add("fbToken", FacebookManager.Instance.AccessToken);

			MicroFireService.Instance.QueueRequest("/v2/facebook", parameters, onConnectResponse);
		}

		private void onConnectResponse(int _status, string _text)
		{
			Debug.Log("connect response: " + _status + " " + _text);
			if (_status == 401) // unauthorized
			{
				MicroFireUserService.Instance.InvalidateSession();
			}
			if (_status == 200) // Ok
			{
				FacebookConnectResponse response = JsonUtility.FromJson<FacebookConnectResponse>(_text);
				// Codes other than 0 and 1 fall through to a plain failure.
				if (response.code == 0) // Success
				{
					callFbConnectCallback(true, null);
					return;
				}
				if (response.code == 1) // Conflicting user -> Offer to load this user's savagame
				{
					// The callback waits for the savegame meta and then reports failure together
					// with the conflicting user.
					MicroFireSavegameService.Instance.GetSavegameMeta(_dictionary => {
						ConflictingUser user = new ConflictingUser(response.userId, _dictionary);
						callFbConnectCallback(false, user);
					});

					return;
				}
			}
			
			// Reached for 401, any other non-200 status and unknown codes.
			callFbConnectCallback(false, null);
		}

		private Action<bool> fbDisconnectCallback;

		private void callFbDisconnectCallback(bool _succeeded)
		{
			if (fbDisconnectCallback != null)
			{
				Action<bool> cb = fbDisconnectCallback;
				fbDisconnectCallback = null;
				cb(_succeeded);
			}
		}
		
		public void DisconnectFromFacebook(Action<bool> _callback)
		{
			fbDisconnectCallback = _callback;

			if (!MicroFireUserService.Instance.HasSessionId)
			{
				callFbDisconnectCallback(false);
				return;
			}
			
			// Unlike connect, these parameters carry only the action and token, not the session
			// id.
			Dictionary<string, string> parameters = new Dictionary<string, string> ();
			parameters.Add("action", "disconnect");
			parameters.Add("fbToken", FacebookManager.Instance.AccessToken);
			
			MicroFireService.Instance.QueueRequest("/v2/facebook", parameters, onDisconnectResponse);
		}

		private void onDisconnectResponse(int _status, string _text)
		{
			Debug.Log("disconnect response: " + _status + " " + _text);
			if (_status == 401) // unauthorized
			{
				MicroFireUserService.Instance.InvalidateSession();
			}
			// Success depends on the status alone; the body is only logged.
			if (_status == 200) // Ok
			{
				callFbDisconnectCallback(true);
				return;
			}
			
			callFbDisconnectCallback(false);
		}
		
		[Serializable]
		public class FacebookConnectResponse
		{
			public int code;
			public string message;
			public string userId;
		}

		public class ConflictingUser
		{
			/// <summary>
			/// A null meta or a missing key leaves the field as N/A.
			/// </summary>
			public ConflictingUser(string _userId, Dictionary<string, string> _meta)
			{
				userId = _userId;
				Dimension = "N/A";
				if (_meta != null && _meta.ContainsKey("Dimension"))
				{
					Dimension = _meta["Dimension"];
				}
				HighestSector = "N/A";
				if (_meta != null && _meta.ContainsKey("HighestSector"))
				{
					HighestSector = _meta["HighestSector"];
				}
			}

			public string userId;
			public string HighestSector;
			public string Dimension;
		}
	}
}
