/*
 * Dialog shown when linking Facebook finds a cloud account that conflicts with local progress. It
 * displays both sides' highest sector and dimension and returns one of three resolutions through
 * EndedCallback. Show fills the texts and wires the buttons only when a Config was given, and the
 * back button counts as Logout. Because the callback is cleared on first use, one resolution is
 * delivered per showing.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using aldetor;
using aldetor.util;

namespace aldetor.ui
{
	public class FacebookConflictScreen : IScreen, IPoolingAware
	{
		public Button UseCloudButton;
		public Button UseLocalButton;
		public Button LogoutButton;

		public LocalizableText LocalUserData;
		public LocalizableText RemoteUserData;

		private Config config;

		public void onObjectReleased(GameObject _releasedObject)
		{
			UseCloudButton.onClick.RemoveAllListeners();
			UseLocalButton.onClick.RemoveAllListeners();
			LogoutButton.onClick.RemoveAllListeners();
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
			onLogout();
		}

		public override void Init(ScreenController _screenController, object _data)
		{
			config = _data as Config;
		}

		public override void Show(bool _firstTime)
		{
			if (config != null)
			{
				// Local values arrive as doubles and are formatted here; remote values arrive as
				// ready-made strings and are shown as given.
				LocalUserData.SetText(GameUtil.DoubleToFormatedString(config.LocalUserHighestSector), GameUtil.DoubleToFormatedString(config.LocalUserDimension));
				RemoteUserData.SetText(config.RemoteUserHighestSector, config.RemoteUserDimension);

				UseLocalButton.onClick.AddListener(onUseLocal);
				UseCloudButton.onClick.AddListener(onUseCloud);
				LogoutButton.onClick.AddListener(onLogout);
			}
		}

		private void callEndedCallback(FacebookConflictResolution _resolution)
		{
			if (config != null && config.EndedCallback != null)
			{
				Action<FacebookConflictResolution> endedCallback = config.EndedCallback;
				config.EndedCallback = null;
				endedCallback(_resolution);
			}
		}

		private void onLogout()
		{
			callEndedCallback(FacebookConflictResolution.Logout);
		}

		private void onUseCloud()
		{
			callEndedCallback(FacebookConflictResolution.UseCloud);
		}

		private void onUseLocal()
		{
			callEndedCallback(FacebookConflictResolution.UseLocal);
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
			public Action<FacebookConflictResolution> EndedCallback;
			public double LocalUserHighestSector;
			public double LocalUserDimension;
			public string RemoteUserHighestSector;
			public string RemoteUserDimension;
		}

		/// <summary>
		/// FacebookHelper acts on these values: Logout logs out and cancels, UseLocal relinks so
		/// the device data wins, and UseCloud switches to the cloud save.
		/// </summary>
		public enum FacebookConflictResolution
		{
			Logout,
			UseCloud,
			UseLocal
		}

		#endregion
	}
}
