/*
 * Quit-confirmation dialog that answers EndedCallback with true for yes, and false for no, a
 * backdrop tap or the back button. Init only stores the Config and Show adds the button listeners.
 * Reset registers the back handler and release unregisters it.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using aldetor;
using aldetor.util;

namespace aldetor.ui
{
	public class ExitGameScreen : IScreen, IPoolingAware
	{
		public Button YesButton;
		public Button NoButton;
		public Button ClickCatcher;

		private Config config;

		public void onObjectReleased(GameObject _releasedObject)
		{
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}

		private void OnDestroy()
		{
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

		public override void Init(ScreenController _screenController, object _data)
		{
			config = _data as Config;
		}

		public override void Show(bool _firstTime)
		{
			YesButton.onClick.AddListener(onYesButton);
			NoButton.onClick.AddListener(onNoButton);
			ClickCatcher.onClick.AddListener(onClickCatcher);
		}

		/// <summary>
		/// The callback is cleared before it runs, so only the first answer reaches the caller and
		/// later taps do nothing.
		/// </summary>
		private void callEndedCallback(bool _val)
		{
			if (config != null && config.EndedCallback != null)
			{
				Action<bool> endedCallback = config.EndedCallback;
				config.EndedCallback = null;
				endedCallback(_val);
			}
		}

		private void onClickCatcher()
		{
			callEndedCallback(false);
		}

		private void onNoButton()
		{
			callEndedCallback(false);
		}

		private void onYesButton()
		{
			callEndedCallback(true);
		}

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
			return new SerializableData(1);
		}

		public override void Deserialize(SerializableData _data)
		{
		
		}

		#region Config
		/// <summary>
		/// Handed to Init as its data object; without it no answer is reported.
		/// </summary>
		public class Config
		{
			public Action<bool> EndedCallback;
		}
		#endregion
	}

}
