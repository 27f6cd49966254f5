/**
 * This class handles getting and receiving broadcast messages and loads the asetbundle. 
 */
using System.Collections.Generic;
using aldetor.ui;
using UnityEngine;
using microfire = aldetor.microfire;

namespace aldetor
{
	/// <summary>
	/// Bridges the broadcast service, the remote asset loader and the notification panel: received
	/// messages request their bundles, a loaded bundle can raise an info icon, and clicking that
	/// icon shows the ready messages one after another.
	/// </summary>
	public class BroadcastMessageManager : MonoBehaviour
	{
		public NotificationsPanelUI Notifications;
		// Use this for initialization
		void Start()
		{
			// Subscribed before the pull so that a broadcast raised during PullBroadcastMessages
			// itself still reaches the handler.
			microfire.MicroFireBroadcastService.Instance.BroadcastReceived += onBroadcastreceived;
			microfire.MicroFireBroadcastService.Instance.PullBroadcastMessages();
			Notifications.NotificationClicked += onNotificationClicked;
			RemoteAssetManager.Instance.AssetBundleLoaded += onAssetBundleLoaded;
		}

		void OnDestroy()
		{
			microfire.MicroFireBroadcastService.Instance.BroadcastReceived -= onBroadcastreceived;
			Notifications.NotificationClicked -= onNotificationClicked;
			RemoteAssetManager.Instance.AssetBundleLoaded -= onAssetBundleLoaded;
		}


		/// <summary>
		/// Requests a bundle for every pending message each time the event fires, so bundles of
		/// earlier messages are requested again too.
		/// </summary>
		private void onBroadcastreceived()
		{
			List<microfire.MicroFireBroadcastService.BroadcastMessage> messages = microfire.MicroFireBroadcastService.Instance.PendingMessages;
			for (int i = 0; i < messages.Count; i++)
			{
				RemoteAssetManager.Instance.RequestAssetBundle(messages[i].bundleId);
			}
		}

		/// <summary>
		/// Only the info icon is handled; it is removed first and comes back only when a later
		/// bundle load finds a ready message.
		/// </summary>
		private void onNotificationClicked(aldetor.ui.NotificationsPanelUI.NotificationType _notificationType)
		{
			if (_notificationType == aldetor.ui.NotificationsPanelUI.NotificationType.InfoNotification)
			{
				Notifications.RemoveNotification(NotificationsPanelUI.NotificationType.InfoNotification);
				showNotifications();
			}
		}

		/// <summary>
		/// The loaded bundle's name in _s is not used; any pending message whose bundle is loaded
		/// is enough to raise the icon.
		/// </summary>
		private void onAssetBundleLoaded(string _s)
		{
			List<microfire.MicroFireBroadcastService.BroadcastMessage> messages = microfire.MicroFireBroadcastService.Instance.PendingMessages;
			bool found = false;

			for (int i = 0; i < messages.Count; i++)
			{
				if (RemoteAssetManager.Instance.IsBundleLoaded(messages[i].bundleId))
				{
					found = true;
					break;
				}
			}

			// Example: a ready message with HighestSector 2 adds no icon, and the check only
			// repeats on the next bundle load.
			if (found && GameProgressManager.Instance.HighestSector >= 3)
			{
				Notifications.AddNotification(NotificationsPanelUI.NotificationType.InfoNotification);
			}
		}

		/// <summary>
		/// Picks the first pending message whose bundle is loaded; every ending path calls this
		/// method again, so messages are shown in turn until none is ready, and then the icon is
		/// removed.
		/// </summary>
		private void showNotifications()
		{
			List<microfire.MicroFireBroadcastService.BroadcastMessage> messages = microfire.MicroFireBroadcastService.Instance.PendingMessages;
			microfire.MicroFireBroadcastService.BroadcastMessage message = null;
			for (int i = 0; i < messages.Count; i++)
			{
				if (RemoteAssetManager.Instance.IsBundleLoaded(messages[i].bundleId))
				{
					message = messages[i];
					break;
				}
			}

			if (message != null)
			{
				// The callback receives the asset as an IScreen; a false result means it could not
				// be used as a screen.
				RemoteAssetManager.Instance.GetAsset(message.bundleId.name, message.assetId , (aldetor.ui.IScreen _screen) =>
				{
					if (_screen)
					{
						BroadcastMessageScreen.Config config = new BroadcastMessageScreen.Config();
						// Runs at most once per shown screen, because BroadcastMessageScreen
						// clears EndedCallback before invoking it.
						config.EndedCallback = () =>
						{
							ScreenController.MenuInstance.PopScreen();
							// Game time is restored only when no other menu screen remains, fading
							// back to a factor of 1 over 0.3.
							if (ScreenController.MenuInstance.ScreenCount == 0)
							{
								TimeManager.Instance.FadeTimeFactor(1f, 0.3f, aldetor.util.SplineEasing.CubicOut);
							}
							// Done before the next showNotifications call, which then looks for
							// the next ready message.
							microfire.MicroFireBroadcastService.Instance.MarkMessageViewed(message.id);
							showNotifications();
						};
						// Game time is frozen while the message screen is open.
						TimeManager.Instance.SetTimeFactor(0f);
						ScreenController.MenuInstance.PushScreen(_screen, config);
					}
					else
					{
						// An asset that gives no screen is ignored rather than marked viewed, and
						// the search moves on.
						microfire.MicroFireBroadcastService.Instance.IgnoreMessage(message.id);
						showNotifications();						
					}
				});
			}
			else
			{
				Notifications.RemoveNotification(NotificationsPanelUI.NotificationType.InfoNotification);
			}
		}

	}
}
