/*
 * Simple message dialog. Init copies Config.Text into the text field and wires CloseButton to
 * EndedCallback, which runs on each close tap; release removes that listener and the back handler.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace aldetor.ui
{
	public class DevMessageScreen : IScreen, IPoolingAware
	{
		public Text TextField;
		public Button CloseButton;

		private Config config;

		public void onObjectReleased(GameObject _releasedObject)
		{
			CloseButton.onClick.RemoveAllListeners();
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

		/// <summary>
		/// Back does nothing here; only CloseButton reaches EndedCallback.
		/// </summary>
		private void onBackButton()
		{
			
		}

		public override void Init(ScreenController _screenController, object _data)
		{
			config = _data as Config;
			// With no Config, the text field keeps whatever it showed before.
			if (config != null)
			{
				TextField.text = config.Text;
			}

			CloseButton.onClick.AddListener(onCloseButton);
		}

		private void onCloseButton()
		{
			// The callback is not cleared, so each tap invokes it again.
			if (config != null && config.EndedCallback != null)
			{
				config.EndedCallback();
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
		public class Config
		{
			public string Text;
			public Action EndedCallback;
		}
		#endregion
	
	}
}
