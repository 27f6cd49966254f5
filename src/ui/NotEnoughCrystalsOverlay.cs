/*
 * Overlay that shows how many crystals are needed and reports the player's choice once through
 * Config.EndedCallback. The main button reports true, and the click catcher or back button reports
 * false. Fades complete immediately, and serialization stores only a fixed SerializableData.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using aldetor.util;

namespace aldetor.ui
{
	public class NotEnoughCrystalsOverlay : IScreen, IPoolingAware 
	{
		public class Config
		{
			public double NeededCrystals;
			public Action<bool> EndedCallback;
		}

		public LocalizableText Text;
		public Button Button;
		public Button ClickCatcher;

		private Config config;

		#region IPoolingAware implementation

		public void onObjectReleased (GameObject _releasedObject)
		{
			ClickCatcher.onClick.RemoveAllListeners	();
			Button.onClick.RemoveAllListeners ();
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
		/// <summary>
		/// A back press counts as dismissing the overlay and reports false.
		/// </summary>
		private void onBackButton()
		{
			onClickCatcher ();
		}
		#endregion

		public override void Init (ScreenController _screenController, object _data)
		{
			// A null or differently typed payload leaves config null. The text is then left as it
			// was, and both buttons do nothing.
			config = _data as Config;
		}
		public override void Show (bool _firstTime)
		{
			if (config != null)
			{
				// Formats the needed amount with the shared number formatter that the shop labels
				// use.
				Text.SetText (GameUtil.DoubleToFormatedString(config.NeededCrystals,false));
			}
			// Listeners are added on every Show and removed only in onObjectReleased.
			ClickCatcher.onClick.AddListener (onClickCatcher);
			Button.onClick.AddListener (onShopButton);
		}
		private void onShopButton()
		{
			callCloseCallback (true);
		}
		private void onClickCatcher()
		{
			callCloseCallback (false);
		}
		private void callCloseCallback(bool _val)
		{
			if (config != null && config.EndedCallback != null)
			{
				// The callback is cleared before it is invoked, so the first click or back press
				// wins and later ones are ignored.
				var ec = config.EndedCallback;
				config.EndedCallback = null;
				ec (_val);
			}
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
