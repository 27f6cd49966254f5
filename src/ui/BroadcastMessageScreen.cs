/**
 * UI class that shows the broadcast message screen.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
	/// <summary>
	/// Pooled screen that waits for one click or back press and then runs the EndedCallback from
	/// its Config once.
	/// </summary>
	public class BroadcastMessageScreen : IScreen, IPoolingAware
	{

		public Button ClickCatcher;

		public DateTime time;
		public class Config
		{
			public Action EndedCallback;
		}
		private Config config;

		/// <summary>
		/// Undoes what Reset and Show register, so a pooled screen carries no listeners into its
		/// next use.
		/// </summary>
		public void onObjectReleased(GameObject _releasedObject)
		{
			ClickCatcher.onClick.RemoveAllListeners();
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}

		public void Reset()
		{
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}

		private void onBackButton()
		{
			onClickCatcher();
		}

		/// <summary>
		/// Data that is not a Config leaves config null, and clicks then do nothing.
		/// </summary>
		public override void Init(ScreenController _screenController, object _data)
		{
			config = _data as Config;
		}

		public override void Show(bool _firstTime)
		{
			ClickCatcher.onClick.AddListener(onClickCatcher);
		}

		private void onClickCatcher()
		{
			if (config != null && config.EndedCallback != null)
			{
				// Cleared before the call, so a second click or back press during or after the
				// callback does nothing.
				Action callback = config.EndedCallback;
				config.EndedCallback = null;
				callback();
			}
		}

		/// <summary>
		/// No fade animation; both callbacks run at once.
		/// </summary>
		public override void FadeIn(Action _callback)
		{
			_callback();
		}

		public override void FadeOut(Action _callback)
		{
			_callback();
		}

		public override SerializableData Serialize()
		{
			return new
			SerializableData(1);
		}

		public override void Deserialize(SerializableData _data)
		{
		}

	}
}
