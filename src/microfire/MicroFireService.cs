using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;

namespace aldetor.microfire
{
	/// <summary>
	/// Process-wide singleton that sends the backend requests one at a time, in the order they were
	/// queued, and calls the 10, 60 and 300 second interval callbacks. Both are driven by its Update,
	/// and it survives scene loads.
	/// </summary>
	public class MicroFireService : MonoBehaviour
	{
		private static MicroFireService instance;

		public static MicroFireService Instance
		{
			get
			{
				// Created on first access, so no scene needs to hold one.
				if (instance == null)
				{
					var go = new GameObject("MicroFireService");
					instance = go.AddComponent<MicroFireService>();
				}
				return instance;
			}
		}

		/// <summary>
		/// Status handed to a callback when no HTTP answer came: the server could not be reached, or
		/// the request was dropped from the queue. Callers treat every status but 200 and 401 as failure.
		/// </summary>
		private const int NO_RESPONSE = 0;

		private class Request
		{
			public string Path;
			public Dictionary<string, string> Parameters;
			public byte[] Body;
			public Action<int, string> Callback;
		}

		private class Intervall
		{
			public float Seconds;
			public float Last;
			public List<Action> Callbacks = new List<Action>();

			public void Tick(float _now)
			{
				if (_now - Last >= Seconds)
				{
					Last = _now;
					// A copy, so a callback may register another one.
					foreach (Action cb in Callbacks.ToArray())
					{
						cb();
					}
				}
			}
		}

		private string baseUrl = string.Empty;
		private List<Request> queue = new List<Request>();
		private UnityWebRequest activeRequest;
		private Action<int, string> activeCallback;
		private bool exclusiveMode;
		private TimeSpan serverTimeOffset;
		private Intervall intervall10 = new Intervall { Seconds = 10 };
		private Intervall intervall60 = new Intervall { Seconds = 60 };
		private Intervall intervall300 = new Intervall { Seconds = 300 };

		void Awake()
		{
			if (instance != null && instance.GetInstanceID() != GetInstanceID())
			{
				Destroy(gameObject);
				return;
			}
			instance = this;
			DontDestroyOnLoad(gameObject);
			intervall10.Last = intervall60.Last = intervall300.Last = Time.realtimeSinceStartup;
		}

		/// <summary>
		/// Sets the base URL that every request path is appended to.
		/// </summary>
		public void SetURL(string _baseUrl)
		{
			baseUrl = _baseUrl;
		}

		/// <summary>
		/// Queues a GET (the query is part of the path) when the parameters are null, else a form POST.
		/// </summary>
		public void QueueRequest(string _path, Dictionary<string, string> _parameters, Action<int, string> _callback)
		{
			queue.Add(new Request { Path = _path, Parameters = _parameters, Callback = _callback });
		}

		/// <summary>
		/// Queues a POST of a ready form-urlencoded body.
		/// </summary>
		public void QueueRawRequest(string _path, byte[] _body, Action<int, string> _callback)
		{
			queue.Add(new Request { Path = _path, Body = _body, Callback = _callback });
		}

		/// <summary>
		/// Drops every queued request; their callbacks get NO_RESPONSE. A request already sent still
		/// reports its answer.
		/// </summary>
		public void ClearQueue()
		{
			List<Request> dropped = queue;
			queue = new List<Request>();
			foreach (Request r in dropped)
			{
				r.Callback(NO_RESPONSE, string.Empty);
			}
		}

		public bool IsExclusiveMode { get { return exclusiveMode; } }

		/// <summary>
		/// From now on only login and savegame requests are sent; the others are dropped when their
		/// turn comes.
		/// </summary>
		public void SwitchExclusiveMode()
		{
			exclusiveMode = true;
		}

		public void SwitchPublicMode()
		{
			exclusiveMode = false;
		}

		/// <summary>
		/// The server's clock, from the Date header of the last answer, or the local clock if no
		/// answer carried one yet.
		/// </summary>
		public DateTime GetServerTime()
		{
			return DateTime.UtcNow + serverTimeOffset;
		}

		public void AddIntervall10Callback(Action _callback)
		{
			intervall10.Callbacks.Add(_callback);
		}

		public void AddIntervall60Callback(Action _callback)
		{
			intervall60.Callbacks.Add(_callback);
		}

		public void AddIntervall300Callback(Action _callback)
		{
			intervall300.Callbacks.Add(_callback);
		}

		void Update()
		{
			float now = Time.realtimeSinceStartup;
			intervall10.Tick(now);
			intervall60.Tick(now);
			intervall300.Tick(now);

			if (activeRequest != null && activeRequest.isDone)
			{
				finishRequest();
			}
			while (activeRequest == null && queue.Count > 0)
			{
				Request next = queue[0];
				queue.RemoveAt(0);
				if (exclusiveMode && !next.Path.StartsWith("/v2/auth") && !next.Path.StartsWith("/v2/savegame"))
				{
					next.Callback(NO_RESPONSE, string.Empty);
				}
				else
				{
					sendRequest(next);
				}
			}
		}

		private void sendRequest(Request _request)
		{
			string url = baseUrl + _request.Path;
			if (_request.Body != null)
			{
				activeRequest = new UnityWebRequest(url, "POST");
				activeRequest.uploadHandler = new UploadHandlerRaw(_request.Body);
				activeRequest.downloadHandler = new DownloadHandlerBuffer();
				activeRequest.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
			}
			else if (_request.Parameters != null)
			{
				activeRequest = UnityWebRequest.Post(url, _request.Parameters);
			}
			else
			{
				activeRequest = UnityWebRequest.Get(url);
			}
			activeCallback = _request.Callback;
			activeRequest.Send();
		}

		private void finishRequest()
		{
			UnityWebRequest request = activeRequest;
			Action<int, string> callback = activeCallback;
			activeRequest = null;
			activeCallback = null;

			int status = NO_RESPONSE;
			string text = string.Empty;
			if (request.isError)
			{
				Debug.LogWarning("MicroFire request failed: " + request.error);
			}
			else
			{
				status = (int)request.responseCode;
				text = request.downloadHandler.text;
				DateTime serverTime;
				string date = request.GetResponseHeader("Date");
				if (date != null && DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out serverTime))
				{
					serverTimeOffset = serverTime - DateTime.UtcNow;
				}
			}
			callback(status, text);
		}
	}
}
