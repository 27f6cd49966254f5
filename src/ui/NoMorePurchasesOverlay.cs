/*
 * Overlay screen that reports the player's choice once through Config.EndedCallback. The main
 * button reports true, and the click catcher or back button reports false. Fades complete
 * immediately, and serialization stores only a fixed SerializableData.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace aldetor.ui
{
	public class NoMorePurchasesOverlay : IScreen, IPoolingAware 
	{
		public class Config
		{
			public Action<bool> EndedCallback;
		}
		public Button Button;
		public Button ClickCatcher;

		private Config config;

		#region IPoolingAware implementation

		public void onObjectReleased (GameObject _releasedObject)
		{
			ClickCatcher.onClick.RemoveAllListeners	();
			Button.onClick.RemoveAllListeners ();
			// Back-button registration is paired with Reset, so a released overlay no longer
			// reacts to back presses.
			Lifecycle.Instance.UnregisterBackButtonCallback (onBackButton);
		}

		private void OnDestroy()
		{
			Lifecycle.Instance.UnregisterBackButtonCallback (onBackButton);
		}
		public void Reset ()
		{
			Lifecycle.Instance.RegisterBackButtonCallback (onBackButton);
		}
		private void onBackButton()
		{
			onClickCatcher ();
		}
		#endregion

		public override void Init (ScreenController _screenController, object _data)
		{
			// A null or differently typed payload leaves config null, and then both buttons do
			// nothing.
			this.config = _data as Config;
		}
		public override void Show (bool _firstTime)
		{
			// Listeners are added on every Show and removed only in onObjectReleased.
			ClickCatcher.onClick.AddListener (onClickCatcher);
			Button.onClick.AddListener (onShopButton);
		}
		private void callEndedCallback(bool _val)
		{
			if (config != null && config.EndedCallback != null)
			{
				// The callback is cleared before it is invoked, so repeated clicks or a back press
				// cannot report a second result.
				var ec = config.EndedCallback;
				config.EndedCallback = null;
				ec (_val);
			}
		}
		private void onShopButton()
		{
			callEndedCallback (true);
		}
		private void onClickCatcher()
		{
			callEndedCallback (false);
		}
		public override void FadeIn (Action _callback)
		{
			_callback ();
		}

		public override void FadeOut (Action _callback)
		{
			_callback ();
		}
		public override SerializableData Serialize ()
		{
			return new SerializableData (1);
		}

		public override void Deserialize (SerializableData _data)
		{
		}
	}

}
