using System;
using System.Collections.Generic;
using aldetor.util;
using UnityEngine;

namespace aldetor
{
	/// <summary>
	/// Game time: the frame delta scaled by a time factor (0 freezes the game, 1 is normal speed).
	/// Created on first access and kept across scene loads; every frame it advances a running
	/// fade of the factor and calls the registered delta-time and real-time callbacks.
	/// </summary>
	public class TimeManager : MonoBehaviour
	{
		private static TimeManager instance;
		public static TimeManager Instance
		{
			get
			{
				if (instance == null)
				{
					var go = new GameObject("TimeManager");
					instance = go.AddComponent<TimeManager>();
				}
				return instance;
			}
		}

		private static bool cutsceneActive;

		private float timeFactor = 1f;
		private ValueEasing fade;
		private float fadeTarget;
		private List<Action<float>> deltaTimeCallbacks = new List<Action<float>>();
		private List<Action<float>> realtimeCallbacks = new List<Action<float>>();

		/// <summary>
		/// The frame delta scaled by the time factor.
		/// </summary>
		public static float DeltaTime
		{
			get { return Time.deltaTime * Instance.timeFactor; }
		}

		public static bool CutsceneActive
		{
			get { return cutsceneActive; }
		}

		public float TimeFactor
		{
			get { return timeFactor; }
		}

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

		/// <summary>
		/// Sets the factor at once and stops a running fade.
		/// </summary>
		public void SetTimeFactor(float _factor)
		{
			fade = null;
			timeFactor = _factor;
		}

		/// <summary>
		/// Moves the factor from its current value to the target over the duration in real time.
		/// </summary>
		public void FadeTimeFactor(float _target, float _duration, SplineEasing _easing = SplineEasing.Linear)
		{
			fade = new ValueEasing(timeFactor, _target, _duration, _easing);
			fadeTarget = _target;
		}

		public void SetCutsceneActive(bool _active)
		{
			cutsceneActive = _active;
		}

		public void AddDeltaTimeCallback(Action<float> _callback)
		{
			deltaTimeCallbacks.Add(_callback);
		}

		public void AddRealtimeCallback(Action<float> _callback)
		{
			realtimeCallbacks.Add(_callback);
		}

		void Update()
		{
			float realDelta = Time.deltaTime;
			if (fade != null)
			{
				fade.Increase(realDelta);
				timeFactor = fade.EndReached ? fadeTarget : fade.Current;
				if (fade.EndReached)
				{
					fade = null;
				}
			}
			float delta = realDelta * timeFactor;
			for (int i = 0; i < deltaTimeCallbacks.Count; i++)
			{
				deltaTimeCallbacks[i](delta);
			}
			for (int i = 0; i < realtimeCallbacks.Count; i++)
			{
				realtimeCallbacks[i](realDelta);
			}
		}
	}
}
