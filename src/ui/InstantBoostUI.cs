/*
 * A single HUD slot that shows the icon and remaining time of an active instant boost. Other code
 * reaches it through the static Instance and calls Activate, UpdateDuration and Deactivate on it.
 */
using UnityEngine;
using UnityEngine.UI;
using aldetor.config;
using aldetor.util;

namespace aldetor.ui
{
    public class InstantBoostUI : MonoBehaviour
    {
        public Image Icon;
        public Text Duration;
        
        private static InstantBoostUI instance;

        public static InstantBoostUI Instance
        {
            get
            {
                return instance;
            }
        }

        private void Awake()
        {
            // A second copy destroys its own GameObject and leaves the first one as Instance.
            if (instance != null && instance.GetInstanceID() != GetInstanceID())
            {
                Destroy(gameObject);
                
                return;
            }
            
            instance = this;
        }
        
        public void Activate(InstantBoostConfig _config)
        {
            Icon.gameObject.SetActive(true);
            Icon.sprite = _config.Image;
        }

        public void UpdateDuration(float _seconds)
        {
            // Only rewrites the text. Activate and Deactivate touch the icon, not this label.
            Duration.text = GameUtil.DoubleToFormatedShortTimeString(_seconds);
        }

        public void Deactivate()
        {
            Icon.gameObject.SetActive(false);
        }
    }
}
