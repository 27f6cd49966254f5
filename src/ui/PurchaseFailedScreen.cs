/*
 * Shows why a store purchase failed and closes through a callback the caller supplies, from either
 * its button or the back button. Init reads a Config and shows the cancellation text for
 * UserCancelled; for any other reason it shows the error text keyed by the numeric failure reason.
 * Reset registers the back-button handler, and onObjectReleased removes it along with the button
 * listeners, so the pool has to call Reset before each reuse.
 */
using System;
using aldetor.config;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class PurchaseFailedScreen : IScreen, IPoolingAware
	{
		public LocalizableText UserCanencelledText;
		public LocalizableText ErrorText;
		public Button Button;
		
		Config config;
		
		public class Config
		{
			public Action CloseCallback;
			public PurchaseFailureReason Reason;
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
			Button.onClick.RemoveAllListeners();
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}
		
		void OnDestroy()
		{
			Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
		}

		public void Reset()
		{
			Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
		}
		
		void onBackButton()
		{
			onButtonClicked();
		}
        
		public override void Init(ScreenController _screenController, object _data)
		{
			// A null or non-Config payload leaves both texts as they are and makes the button do
			// nothing.
			config = _data as Config;
			
			Button.onClick.AddListener(onButtonClicked);
			
			if(config!=null)
			{
				if(config.Reason==PurchaseFailureReason.UserCancelled)
				{
					UserCanencelledText.gameObject.SetActive(true);
					ErrorText.gameObject.SetActive(false);
				}
				else
				{
					UserCanencelledText.gameObject.SetActive(false);
					ErrorText.SetText((int)config.Reason);
					ErrorText.gameObject.SetActive(true);
				}
			}
		}
        
		void onButtonClicked()
		{
			// The callback is cleared before it runs, so a button click and a back press together
			// fire it only once.
			if (config != null && config.CloseCallback != null)
			{
				Action action = config.CloseCallback;
				config.CloseCallback = null;
				action();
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
		
	}
}
