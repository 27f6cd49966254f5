/*
 * Polls the server for broadcast messages, keeps the ones the player has not viewed, and stores
 * which message ids were viewed through the save game system. Initialize hooks
 * checkBroadcastMessages onto the service's 300 interval callback and runs one poll at once. A
 * poll is skipped while another is in flight or exclusive mode is on. The response handler filters
 * messages against the saved views and raises BroadcastReceived while any remain.
 * MarkMessageViewed records a view and saves it, while IgnoreMessage only drops a message until
 * the next successful poll rebuilds the list.
 */
using System;
using System.Collections.Generic;
using aldetor.DevMsg;
using aldetor.savegame;
using UnityEngine;

namespace aldetor.microfire
{
	public class MicroFireBroadcastService : ISaveGameDataManager
	{
		/// <summary>
		/// Created lazily by Instance; the constructor reads the save game, so
		/// SaveGameManager.Instance must be usable on first access.
		/// </summary>
		private static MicroFireBroadcastService instance;

		private bool initialized = false;
		/// <summary>
		/// Set before a request is queued and cleared only in onBroadcastsReceived, so polling
		/// resumes only once the callback has run.
		/// </summary>
		private bool requestActive;

		private MicroFireBroadcastService()
		{
			restoreState();
		}

		public event Action BroadcastReceived;

		/// <summary>
		/// Messages from the last readable response that are not viewed or ignored; PendingMessages
		/// returns this same list, not a copy.
		/// </summary>
		private List<BroadcastMessage> pendingMessage = new List<BroadcastMessage>();

		/// <summary>
		/// Keyed by message id; this is the only state written to the save game.
		/// </summary>
		private Dictionary<string, BroadcastMessageViewData> views = new Dictionary<string, BroadcastMessageViewData>();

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
			// Replaces the dictionary with the loaded one, so entries made since the last save are
			// dropped on RefreshData.
			views = data.Views;
		}

		private SaveGameDataV3 getSaveGame()
		{
			// The save object holds the live views dictionary rather than a copy.
			return new SaveData_v02
			{
				Views = views
			};
		}

		private void saveState()
		{
			SaveGameDataV3 saveState = getSaveGame();
			SaveGameManager.Instance.StoreSaveGame(this, saveState, GameContext.Instance.Playtime);
		}

		public static MicroFireBroadcastService Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new MicroFireBroadcastService();
				}
				return instance;
			}
		}

		public void Initialize()
		{
			if (!initialized)
			{
				initialized = true;
				MicroFireService.Instance.AddIntervall300Callback(checkBroadcastMessages);
				checkBroadcastMessages();
			}
		}

		public void PullBroadcastMessages()
		{
			checkBroadcastMessages();
		}

		private void checkBroadcastMessages()
		{
			if (!MicroFireService.Instance.IsExclusiveMode && !requestActive)
			{
				requestActive = true;
				// Any platform other than iPhone reports android. Example: iPhone with version 1.2
				// gives /v2/broadcast?platform=ios&version=1.2.
				string platform = "android";
				if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					platform = "ios";
				}
				string request = "/v2/broadcast?platform=" + platform + "&version=" + Application.version;

				MicroFireService.Instance.QueueRequest(request, null, onBroadcastsReceived);
			}
		}

		public List<BroadcastMessage> PendingMessages
		{
			get
			{
				return pendingMessage;
			}
		}

		private void onBroadcastsReceived(int _status, string _text)
		{
			BroadcastResponse response = null;
			try
			{
				// Any status other than 200 leaves response null without parsing.
				response = _status == 200 ? JsonUtility.FromJson<BroadcastResponse>(_text) : null;
			}
			catch (ArgumentException)
			{
				// A malformed body counts as a failed request.
			}
			if (response != null && response.messages != null)
			{
				// The list is rebuilt only from a readable 200. After a failed request the old list
				// stays and the event below can fire again with it.
				pendingMessage.Clear();
				for (int i = 0; i < response.messages.Count; ++i)
				{
					BroadcastMessage message = response.messages[i];
					bool displayed = false;
					// A message with no entry, or an entry whose Viewed is false, stays pending.
					if (views.ContainsKey(message.id))
					{
						displayed = views[message.id].Viewed;
					}

					if (!displayed)
					{
						pendingMessage.Add(message);
					}
				}
			}

			requestActive = false;

			// Fires on every completed poll while the list is non-empty, even if nothing changed.
			if (pendingMessage.Count > 0 && BroadcastReceived != null)
			{
				BroadcastReceived();
			}
		}

		/// <summary>
		/// Creates the view entry if needed, removes the first pending message with this id, and
		/// saves at once so the view survives a restart.
		/// </summary>
		public void MarkMessageViewed(string _id)
		{
			if (!views.ContainsKey(_id))
			{
				views.Add(_id, new BroadcastMessageViewData());
			}
			views[_id].Viewed = true;
			for (int i = 0; i < pendingMessage.Count; ++i)
			{
				if (pendingMessage[i].id == _id)
				{
					pendingMessage.RemoveAt(i);
					break;
				}
			}
			saveState();
		}

		/// <summary>
		/// Records nothing and does not save, so a later readable poll adds the message again.
		/// </summary>
		public void IgnoreMessage(string _id)
		{
			for (int i = 0; i < pendingMessage.Count; ++i)
			{
				if (pendingMessage[i].id == _id)
				{
					pendingMessage.RemoveAt(i);
					break;
				}
			}
		}

		[Serializable]
		public class BroadcastMessageViewData
		{
			public bool Viewed;
		}

		[Serializable]
		public class SaveData_v01 : ISaveGameDataV2
		{
			public Dictionary<string, BroadcastMessageViewData> Views = new Dictionary<string, BroadcastMessageViewData>();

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
			public Dictionary<string, BroadcastMessageViewData> Views = new Dictionary<string, BroadcastMessageViewData>();

			public override int Version
			{
				get
				{
					return 2;
				}
			}

			public static SaveData_v02 Convert(object _obj)
			{
				// SaveData_v01.Convert is handed to SaveGameUtil with the target type; v01 itself
				// passes null.
				return SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);
			}
		}

		[Serializable]
		public class BroadcastResponse
		{
			public List<BroadcastMessage> messages;
		}

		[Serializable]
		public class BroadcastMessage
		{
			public string id;
			public RemoteAssetBundleIdentifier bundleId;
			public string assetId;
		}
	}
}
