/*
 * Prompt that invites the player to log in with Facebook. It reports through EndedCallback: true
 * for the login button, false for a tap outside or the back button. Init stores the Config, Show
 * adds the two listeners, and release removes them along with the back handler.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using aldetor;
using aldetor.util;

namespace aldetor.ui
{
	public class FacebookIntroScreen : IScreen, IPoolingAware
	{
		public Button ClickCatcher;
		public Button LoginButton;

		private Config config;

		public void onObjectReleased(GameObject _releasedObject)
		{
			ClickCatcher.onClick.RemoveAllListeners();
			LoginButton.onClick.RemoveAllListeners();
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
			ClickCatcher.onClick.AddListener(onClickCatcher);
			LoginButton.onClick.AddListener(onLoginButton);
		}

		/// <summary>
		/// The callback is cleared before it runs, so a Config delivers only one answer even if a
		/// tap and a back press both arrive.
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

		private void onLoginButton()
		{
			callEndedCallback(true);
		}

		private void onClickCatcher()
		{
			callEndedCallback(false);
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
		/// Handed to Init as its data object; without it the prompt never reports.
		/// </summary>
		public class Config
		{
			public Action<bool> EndedCallback;
		}

		#endregion
	}
}
