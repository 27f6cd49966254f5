using System.Collections.Generic;
using UnityEngine;

namespace aldetor.util
{
	/// <summary>
	/// Local notifications. There is no device here: scheduled notifications are logged and their
	/// ids kept.
	/// </summary>
	public static class NotificationUtil
	{
		private static List<int> scheduled = new List<int>();

		/// <summary>
		/// Registered for notifications and not switched off in the options.
		/// </summary>
		public static bool NotificationAllowed
		{
			get { return SettingsManager.RegisteredForNotifications && !SettingsManager.DisabledNotifications; }
		}

		public static void RegisterForNoticiations()
		{
			if (!SettingsManager.RegisteredForNotifications)
			{
				Debug.Log("Notifications: registered");
				SettingsManager.Instance.SetRegisteredForNotifications(true);
			}
		}

		/// <summary>
		/// A notification with the same id replaces the one scheduled before.
		/// </summary>
		public static void ScheduleNotification(int _delaySeconds, int _id, string _title, string _message)
		{
			scheduled.Remove(_id);
			scheduled.Add(_id);
			Debug.Log("Notifications: scheduled " + _id + " in " + _delaySeconds + " s: " + _title + " - " + _message);
		}

		public static void CancelAllNotifications()
		{
			Debug.Log("Notifications: cancelled " + scheduled.Count);
			scheduled.Clear();
		}
	}
}
