using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.util
{
	/// <summary>
	/// Local notifications. There is no device here: the scheduled notifications are kept in a
	/// list and logged.
	/// </summary>
	public static class NotificationUtil
	{
		private class Notification
		{
			public int Id;
			public DateTime FireTime;
			public string Title;
			public string Message;
		}

		private static List<Notification> scheduled = new List<Notification>();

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
			scheduled.RemoveAll(n => n.Id == _id);
			scheduled.Add(new Notification { Id = _id, FireTime = DateTime.UtcNow.AddSeconds(_delaySeconds), Title = _title, Message = _message });
			Debug.Log("Notifications: scheduled " + _id + " in " + _delaySeconds + " s: " + _title + " - " + _message);
		}

		public static void CancelAllNotifications()
		{
			Debug.Log("Notifications: cancelled " + scheduled.Count);
			scheduled.Clear();
		}
	}
}
