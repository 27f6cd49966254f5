/*
 * Fetches developer messages for the current session, hands them out one at a time, applies their
 * actions through DevMsgRegistry, and acknowledges each processed message. Acked ids stay in
 * pendingAcks, which is saved, until the server confirms them. Until then, any fetched message
 * with such an id is filtered out, so its actions are not applied a second time. Initialize hooks
 * checkMessages onto the 60 interval callback. Without a session it waits for SessionIdReceived
 * before the first fetch and before resending stored acks. A 401 on any request invalidates the
 * session.
 */
using System;
using System.Collections.Generic;
using aldetor.DevMsg;
using aldetor.savegame;
using UnityEngine;

namespace aldetor.microfire
{
	public class MicroFireDevMsgService : ISaveGameDataManager
	{
		private static MicroFireDevMsgService instance;

		private bool initialized = false;
		/// <summary>
		/// Guards only the fetch; ack requests are not limited by it.
		/// </summary>
		private bool requestActive;

		public event Action DevMsgReceived;

		private List<DevMsgGetResultEntry> pendingDevMessages = new List<DevMsgGetResultEntry>();

		/// <summary>
		/// Ids processed here but not yet confirmed by the server; saved after every change.
		/// </summary>
		private List<string> pendingAcks = new List<string>();

		private MicroFireDevMsgService()
		{
			restoreState();
		}

		public static SaveData_v02 ConvertSaveGame(object _obj)
		{
			return SaveData_v02.Convert(_obj);
		}

		public bool supportsRefresh()
		{
			return true;
		}

		public void RefreshData()
		{
			restoreState();
		}

		public void SaveData()
		{
			saveState();
		}

		private void restoreState()
		{
			SaveGameDataV3 saveGame = SaveGameManager.Instance.GetState(this);
			SaveData_v02 data = ConvertSaveGame(saveGame);
			// Replaces the list with the loaded one.
			pendingAcks = data.PendingAcks;
		}

		private SaveGameDataV3 getSaveGame()
		{
			return new SaveData_v02
			{
				PendingAcks = pendingAcks
			};
		}

		private void saveState()
		{
			SaveGameDataV3 saveState = getSaveGame();
			SaveGameManager.Instance.StoreSaveGame(this, saveState, GameContext.Instance.Playtime);
		}

		public static MicroFireDevMsgService Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new MicroFireDevMsgService();
				}
				return instance;
			}
		}

		public bool HasPendingDevMessages
		{
			get
			{
				return pendingDevMessages.Count > 0;
			}
		}

		/// <summary>
		/// Returns the first message without removing it; ProcessDevMsgActions removes it. Returns
		/// null when the list is empty.
		/// </summary>
		public DevMsgGetResultEntry GetNextDevMessage()
		{
			if (pendingDevMessages.Count > 0)
			{
				return pendingDevMessages[0];
			}
			return null;
		}

		private void checkMessages()
		{
			// A fetch also needs a session id, since it goes into the query.
			if (!MicroFireService.Instance.IsExclusiveMode && MicroFireUserService.Instance.HasSessionId && !requestActive)
			{
				requestActive = true;

				string request = "/v2/devmsg?sessionId=" + MicroFireUserService.Instance.SessionId;

				MicroFireService.Instance.QueueRequest(request, null, onGetDevMsgResponse);
			}
		}

		private void onGetDevMsgResponse(int _status, string _text)
		{
			DevMsgGetResponse response = null;
			try
			{
				response = _status == 200 ? JsonUtility.FromJson<DevMsgGetResponse>(_text) : null;
			}
			catch (ArgumentException)
			{
				// A malformed body counts as a failed request that keeps the old list.
			}
			if (response != null && response.messages != null)
			{
				// The list is rebuilt only from a readable 200.
				pendingDevMessages.Clear();
				for (int i = 0; i < response.messages.Count; ++i)
				{
					DevMsgGetResultEntry message = response.messages[i];
					// Example: with m1 acked but not confirmed, a response of m1 and m2 leaves
					// only m2 pending.
					if (!isPendingAck(message.msgId))
					{
						pendingDevMessages.Add(message);
					}
				}
			}
			// Checked apart from parsing, so a 401 invalidates the session even though no list is
			// built.
			if (_status == 401) // unauthorized
			{
				MicroFireUserService.Instance.InvalidateSession();
			}

			requestActive = false;

			// Fires after every completed fetch while any message is pending.
			if (pendingDevMessages.Count > 0 && DevMsgReceived != null)
			{
				DevMsgReceived();
			}
		}

		/// <summary>
		/// Actions run in list order, and types the registry does not know are skipped. The message
		/// is then removed and acknowledged.
		/// </summary>
		public void ProcessDevMsgActions(DevMsgGetResultEntry _message)
		{
			for (int i = 0; i < _message.actions.Count; ++i)
			{
				IDevMsg msg = DevMsgRegistry.Get(_message.actions[i].type);
				if (msg != null)
				{
					msg.FromJson(_message.actions[i].payload);
					msg.Apply();
				}
			}

			for (int i = 0; i < pendingDevMessages.Count; ++i)
			{
				if (pendingDevMessages[i].msgId == _message.msgId)
				{
					pendingDevMessages.RemoveAt(i);
					break;
				}
			}

			sendAck(_message.msgId);
		}

		private bool isPendingAck(string _msgId)
		{
			return pendingAcks.Contains(_msgId);
		}

		/// <summary>
		/// sendAck adds no duplicate for an id already listed, so the list does not grow during
		/// this loop.
		/// </summary>
		private void processPendingAcks()
		{
			if (MicroFireUserService.Instance.HasSessionId)
			{
				for (int i = 0; i < pendingAcks.Count; ++i)
				{
					sendAck(pendingAcks[i]);
				}
			}
		}

		private void sendAck(string _messageId)
		{
			// The id is recorded before sending, so it stays saved if the request fails or is not
			// sent.
			if (!pendingAcks.Contains(_messageId))
			{
				pendingAcks.Add(_messageId);
			}

			// In exclusive mode nothing is sent; the stored id is sent again by
			// processPendingAcks.
			if (!MicroFireService.Instance.IsExclusiveMode)
			{
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add("sessionId", MicroFireUserService.Instance.SessionId);
				parameters.Add("action", "ack");
				parameters.Add("msgId", _messageId);

				MicroFireService.Instance.QueueRequest("/v2/devmsg", parameters, onDevMsgAckResult);
			}
			saveState();
		}

		private void onDevMsgAckResult(int _status, string _text)
		{
			// Only a 200 removes an ack, and the id removed is the one named in the response body.
			if (_status == 200)
			{
				DevMsgAckResponse response = JsonUtility.FromJson<DevMsgAckResponse>(_text);
				if (response != null && response.msgId != null)
				{
					pendingAcks.Remove(response.msgId);
				}
				saveState();
			}

			if (_status == 401) // unauthorized
			{
				MicroFireUserService.Instance.InvalidateSession();
			}
		}

		public void Initialize()
		{
			if (!initialized)
			{
				initialized = true;
				// The interval callback is added even without a session; checkMessages itself
				// skips until one exists.
				MicroFireService.Instance.AddIntervall60Callback(checkMessages);
				if (MicroFireUserService.Instance.HasSessionId)
				{
					checkMessages();
					processPendingAcks();
				}
				else
				{
					MicroFireUserService.Instance.SessionIdReceived += onSessionIdReceived;
				}
			}
		}

		private void onSessionIdReceived()
		{
			// Unsubscribes first, so this runs once per Initialize.
			MicroFireUserService.Instance.SessionIdReceived -= onSessionIdReceived;
			checkMessages();
			processPendingAcks();
		}

		[Serializable]
		public class SaveData_v01 : ISaveGameDataV2
		{
			public List<string> PendingAcks = new List<string>();

			public override int Version
			{
				get
				{
					return 1;
				}
			}


			public static SaveData_v01 Convert(object _obj)
			{
				return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
			}
		}

		[Serializable]
		public class SaveData_v02 : SaveGameDataV3
		{
			public List<string> PendingAcks = new List<string>();

			public override int Version
			{
				get
				{
					return 2;
				}
			}

			public static SaveData_v02 Convert(object _obj)
			{
				return SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);
			}
		}

		[Serializable]
		public class DevMsgGetResponse
		{
			public List<DevMsgGetResultEntry> messages;
		}

		[Serializable]
		public class DevMsgAckResponse
		{
			public string msgId;
		}
	}
}
