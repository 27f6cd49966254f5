/*
 * Forwards a click on its button as a Clicked event carrying this icon's notification type, but
 * only while the tutorial allows the "Notification_UI" button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using aldetor.balancing;

namespace aldetor.ui
{
    public class NotificationIconUI : MonoBehaviour
    {
        public Button Button;

        public NotificationsPanelUI.NotificationType Type;

        public event Action<NotificationsPanelUI.NotificationType> Clicked;
        
        private void Start()
        {
            Button.onClick.AddListener(onButtonClicked);
        }


        private void onButtonClicked()
        {
            // Blocked clicks are dropped, not queued.
            if (TutorialManager.Instance.IsButtonAllowed("Notification_UI"))
            {
                if (Clicked != null)
                {
                    Clicked(Type);
                }
            }
        }
    }
}
