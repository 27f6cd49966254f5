using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace aldetor.savegame
{
	/// <summary>
	/// Keeps one save file per ISaveGameDataManager under persistentDataPath/savegame, named by the
	/// manager's class name (the file id). Each file is a SaveGameV3Container in JSON whose Data
	/// carries its class in "$type". Survives scene loads and runs the delayed, suspend and
	/// periodic saves from the frame loop.
	/// </summary>
	public class SaveGameManager : MonoBehaviour
	{
		public class FileState
		{
			public string FileId;
			public string Hash;
			public long Playtime;
		}

		private class DelayedJob
		{
			public Action Job;
			public float Remaining;
		}

		private const float AUTO_SAVE_INTERVAL = 60f;

		private static SaveGameManager instance;
		public static SaveGameManager Instance
		{
			get
			{
				if (instance == null)
				{
					var go = new GameObject("SaveGameManager");
					instance = go.AddComponent<SaveGameManager>();
				}
				return instance;
			}
		}

		private Dictionary<string, SaveGameV3Container> files = new Dictionary<string, SaveGameV3Container>();
		private Dictionary<string, ISaveGameDataManager> managers = new Dictionary<string, ISaveGameDataManager>();
		private Dictionary<SaveGameAspect, DelayedJob> delayedJobs = new Dictionary<SaveGameAspect, DelayedJob>();
		private List<Action> suspendCallbacks = new List<Action>();
		private List<Action> autoSaveCallbacks = new List<Action>();
		private float autoSaveTimer;

		void Awake()
		{
			if (instance != null && instance.GetInstanceID() != GetInstanceID())
			{
				Destroy(gameObject);
				return;
			}
			instance = this;
			DontDestroyOnLoad(gameObject);
		}

		void Update()
		{
			float dt = Time.deltaTime;
			foreach (var entry in new List<KeyValuePair<SaveGameAspect, DelayedJob>>(delayedJobs))
			{
				entry.Value.Remaining -= dt;
				if (entry.Value.Remaining <= 0f)
				{
					delayedJobs.Remove(entry.Key);
					entry.Value.Job();
				}
			}
			autoSaveTimer += dt;
			if (autoSaveTimer >= AUTO_SAVE_INTERVAL)
			{
				autoSaveTimer = 0f;
				run(autoSaveCallbacks);
			}
		}

		void OnApplicationPause(bool _pause)
		{
			if (_pause)
			{
				runDelayedJobs();
				run(suspendCallbacks);
				saveManagers();
			}
		}

		private static string folder
		{
			get { return Path.Combine(Application.persistentDataPath, "savegame"); }
		}

		private static string filePath(string _fileId)
		{
			return Path.Combine(folder, _fileId + ".json");
		}

		private static string fileIdOf(ISaveGameDataManager _owner)
		{
			return _owner.GetType().Name;
		}

		private static void run(List<Action> _callbacks)
		{
			for (int i = 0; i < _callbacks.Count; i++)
			{
				_callbacks[i]();
			}
		}

		private void runDelayedJobs()
		{
			var jobs = new List<DelayedJob>(delayedJobs.Values);
			delayedJobs.Clear();
			for (int i = 0; i < jobs.Count; i++)
			{
				jobs[i].Job();
			}
		}

		/// <summary>
		/// The known managers, less those whose MonoBehaviour was destroyed.
		/// </summary>
		private List<ISaveGameDataManager> liveManagers()
		{
			return new List<ISaveGameDataManager>(managers.Values).FindAll(_m => !(_m is UnityEngine.Object && (UnityEngine.Object)_m == null));
		}

		/// <summary>
		/// Asks every live manager to save its data.
		/// </summary>
		private void saveManagers()
		{
			liveManagers().ForEach(_m => _m.SaveData());
		}

		private static string hash(SaveGameDataV3 _data)
		{
			string json = JsonConvert.SerializeObject(_data, typeof(SaveGameDataV3), SaveGameUtil.JsonSettings);
			return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(json))).ToLowerInvariant();
		}

		/// <summary>
		/// Reads a file into the cache; a file that is missing or unreadable is dropped from it.
		/// </summary>
		private SaveGameV3Container load(string _fileId)
		{
			files.Remove(_fileId);
			string path = filePath(_fileId);
			if (File.Exists(path))
			{
				try
				{
					SaveGameV3Container container = JsonConvert.DeserializeObject<SaveGameV3Container>(File.ReadAllText(path), SaveGameUtil.JsonSettings);
					if (container == null)
					{
						throw new JsonException("the file is empty");
					}
					files[_fileId] = container;
				}
				catch (Exception e)
				{
					Debug.LogWarning("Could not read save file " + path + ": " + e.Message);
				}
			}
			return cached(_fileId);
		}

		private SaveGameV3Container cached(string _fileId)
		{
			SaveGameV3Container container;
			return files.TryGetValue(_fileId, out container) ? container : null;
		}

		private void write(string _fileId, SaveGameV3Container _container)
		{
			Directory.CreateDirectory(folder);
			File.WriteAllText(filePath(_fileId), JsonConvert.SerializeObject(_container, SaveGameUtil.JsonSettings));
			files[_fileId] = _container;
		}

		/// <summary>
		/// Loads every save file, one a frame.
		/// </summary>
		public IEnumerator LoadAllCo()
		{
			files.Clear();
			if (Directory.Exists(folder))
			{
				foreach (string path in Directory.GetFiles(folder, "*.json"))
				{
					load(Path.GetFileNameWithoutExtension(path));
					yield return null;
				}
			}
		}

		/// <summary>
		/// The owner's stored data, or null on a fresh install.
		/// </summary>
		public SaveGameDataV3 GetState(ISaveGameDataManager _owner)
		{
			string id = fileIdOf(_owner);
			managers[id] = _owner;
			SaveGameV3Container container = cached(id) ?? load(id);
			return container != null ? container.Data : null;
		}

		public void StoreSaveGame<T>(ISaveGameDataManager _owner, T _data, long _playtime) where T : SaveGameDataV3
		{
			string id = fileIdOf(_owner);
			managers[id] = _owner;
			write(id, new SaveGameV3Container { Data = _data, PlayTime = _playtime, Timestamp = DateTime.UtcNow, Hash = hash(_data) });
		}

		public long HighestPlayTime
		{
			get
			{
				long highest = 0;
				foreach (SaveGameV3Container container in files.Values)
				{
					highest = Math.Max(highest, container.PlayTime);
				}
				return highest;
			}
		}

		public void AddSuspendCallback(Action _callback)
		{
			suspendCallbacks.Add(_callback);
		}

		public void AddAutoSaveCallback(Action _callback)
		{
			autoSaveCallbacks.Add(_callback);
		}

		/// <summary>
		/// Runs the job once the delay has passed; a job already waiting for the aspect is replaced
		/// and keeps its time.
		/// </summary>
		public void AddDelayedStoreJob(SaveGameAspect _aspect, Action _job, float _delay)
		{
			DelayedJob pending;
			if (delayedJobs.TryGetValue(_aspect, out pending))
			{
				pending.Job = _job;
			}
			else
			{
				delayedJobs[_aspect] = new DelayedJob { Job = _job, Remaining = _delay };
			}
		}

		/// <summary>
		/// Saves now what would otherwise wait: pending delayed jobs, the periodic save and every manager's data.
		/// </summary>
		public void NotifyPrioritySave()
		{
			runDelayedJobs();
			autoSaveTimer = 0f;
			run(autoSaveCallbacks);
			saveManagers();
		}

		public void OnExit()
		{
			runDelayedJobs();
			run(suspendCallbacks);
			run(autoSaveCallbacks);
			saveManagers();
		}

		public void RefreshDataManagers()
		{
			foreach (ISaveGameDataManager manager in liveManagers())
			{
				if (manager.supportsRefresh())
				{
					manager.RefreshData();
				}
			}
		}

		public List<FileState> GetFileStates()
		{
			var states = new List<FileState>();
			foreach (var entry in files)
			{
				states.Add(new FileState { FileId = entry.Key, Hash = entry.Value.Hash, Playtime = entry.Value.PlayTime });
			}
			return states;
		}

		/// <summary>
		/// The file's bytes in base64, the form in which the cloud keeps and returns them.
		/// </summary>
		public string GetFileData(string _fileId)
		{
			string path = filePath(_fileId);
			return File.Exists(path) ? Convert.ToBase64String(File.ReadAllBytes(path)) : null;
		}

		public string GetFileHash(string _fileId)
		{
			SaveGameV3Container container = cached(_fileId);
			return container != null ? container.Hash : null;
		}

		public long GetFilePlaytime(string _fileId)
		{
			SaveGameV3Container container = cached(_fileId);
			return container != null ? container.PlayTime : 0;
		}

		public SaveGameDataV3 GetFileObject(string _fileId)
		{
			SaveGameV3Container container = cached(_fileId);
			return container != null ? container.Data : null;
		}

		/// <summary>
		/// Replaces a file with bytes that GetFileData gave (decoded), with the given play time;
		/// null deletes the file.
		/// </summary>
		public void OverwriteSaveGame(string _fileId, byte[] _data, long _playtime)
		{
			if (_data == null)
			{
				files.Remove(_fileId);
				File.Delete(filePath(_fileId));
				return;
			}
			var container = JsonConvert.DeserializeObject<SaveGameV3Container>(Encoding.UTF8.GetString(_data), SaveGameUtil.JsonSettings);
			container.PlayTime = _playtime;
			write(_fileId, container);
		}
	}
}
