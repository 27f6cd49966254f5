/**
 * UI class that handles the notification icons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.ui
{

	/// <summary>
	/// Keeps at most one icon per NotificationType, cloned from a template and parented under
	/// Content; icon clicks are raised again as NotificationClicked.
	/// </summary>
	public class NotificationsPanelUI : MonoBehaviour
	{
		public enum NotificationType
		{
			SyncNotification,
			AdminMessageNotification,
			FacebookNotification,
			InfoNotification,
			DailyRaffleNotification
		}

		public Transform Content;
		public NotificationIconUI SyncIcon;
		public NotificationIconUI AdminMsgIcon;
		public NotificationIconUI FacebookIcon;
		public NotificationIconUI InfoIcon;
		public NotificationIconUI DailyRaffleIcon;

		/// <summary>
		/// Keys are exactly the types currently shown, each mapped to its cloned icon.
		/// </summary>
		private Dictionary<NotificationType, NotificationIconUI> activeNotifications = new Dictionary<NotificationType, NotificationIconUI>();

		public event Action<NotificationType> NotificationClicked;

		/// <summary>
		/// Adding a type that is already shown does nothing.
		/// </summary>
		public void AddNotification(NotificationType _type)
		{
			if (!activeNotifications.ContainsKey(_type))
			{
				NotificationIconUI notif = null;

				if (_type == NotificationType.AdminMessageNotification)
				{
					// Each type clones its own template icon; the template itself is only copied.
					GameObject go = Instantiate(this.AdminMsgIcon.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
					notif = go.GetComponent<NotificationIconUI>();
				}

				if (_type == NotificationType.SyncNotification)
				{
					GameObject go = Instantiate(this.SyncIcon.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
					notif = go.GetComponent<NotificationIconUI>();
				}

				if (_type == NotificationType.FacebookNotification)
				{
					GameObject go = Instantiate(this.FacebookIcon.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
					notif = go.GetComponent<NotificationIconUI>();
				}

				if (_type == NotificationType.InfoNotification)
				{
					GameObject go = Instantiate(this.InfoIcon.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
					notif = go.GetComponent<NotificationIconUI>();
				}

				if (_type == NotificationType.DailyRaffleNotification)
				{
					GameObject go = Instantiate(this.DailyRaffleIcon.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
					notif = go.GetComponent<NotificationIconUI>();
				}

				// A value with no matching branch leaves notif null, and nothing is recorded.
				if (notif != null)
				{
					notif.transform.SetParent(Content, false);
					// The icon passes its type back, and it is forwarded unchanged.
					notif.Clicked += onNotificationClicked;
					activeNotifications.Add(_type, notif);
				}
			}
		}

		private void onNotificationClicked(NotificationType _notificationType)
		{
			if (NotificationClicked != null)
				NotificationClicked(_notificationType);
		}

		/// <summary>
		/// Destroys the clone and forgets it, so a later AddNotification creates a fresh icon;
		/// removing a type that is not shown does nothing.
		/// </summary>
		public void RemoveNotification(NotificationType _type)
		{
			if (activeNotifications.ContainsKey(_type))
			{
				NotificationIconUI notif = activeNotifications[_type];
				Destroy(notif.gameObject);
				activeNotifications.Remove(_type);
			}
		}
	}
}
