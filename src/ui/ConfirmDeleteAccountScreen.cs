/*
 * Modal yes/no confirmation that reports the player's answer through one callback. Init stores the
 * Config, wires the yes button to true, and wires the no button and the backdrop catcher to false.
 * Reset registers the hardware back button, which also answers false. onObjectReleased removes all
 * three button listeners and the back handler, so a pooled instance needs Reset and Init again
 * before it is reused.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using aldetor;
using aldetor.util;
using aldetor.config;
using aldetor.tracking;
using aldetor.ui;

namespace aldetor.ui
{
	public class ConfirmDeleteAccountScreen : IScreen, IPoolingAware
	{
		public Button YesButton;
		public Button NoButton;
		public Button ClickCatcher;
	
		private Config config;

		public void onObjectReleased(GameObject _releasedObject)
		{
			YesButton.onClick.RemoveAllListeners();
			NoButton.onClick.RemoveAllListeners();
			ClickCatcher.onClick.RemoveAllListeners();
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
			onCloseButton();
		}

		public override void Init(ScreenController _screenController, object _data)
		{
			config = _data as Config;
		
			YesButton.onClick.AddListener(onDeleteButton);
			NoButton.onClick.AddListener(onCloseButton);
			ClickCatcher.onClick.AddListener(onCloseButton);
		}

		private void onCloseButton()
		{
			// The null checks let the screen be pushed with no Config or no callback; taps then do
			// nothing.
			if (config != null && config.CloseCallback != null)
			{
				config.CloseCallback(false);
			}
		}

		private void onDeleteButton()
		{
			if (config != null && config.CloseCallback != null)
			{
				config.CloseCallback(true);
			}
		}


		public override void Show(bool _firstTime)
		{
		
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
		/// Handed to Init as its data object; data of any other type leaves config null.
		/// </summary>
		public class Config
		{
			public Action<bool> CloseCallback;
		}
		#endregion
	}

}
