/*
 * One pooled row in the hangar colour list. It shows a colour style's name and image, can be
 * marked as selected, and reports clicks as the style config it holds. The button subscription is
 * added in Reset and removed in onObjectReleased, the IPoolingAware pair, so a reused row keeps a
 * single handler.
 */
using System;
using aldetor.config;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class ShipColorEntryUI : MonoBehaviour, IPoolingAware
    {
        public Image Image;
        public Text Name;
        public TutorialAwareButton Button;

        public GameObject SelectedMarker;

        public event Action<ShipColorStyleConfig> Clicked;

        public ShipColorStyleConfig Config
        {
            get
            {
                return config;
            }
        }

        /// <summary>
        /// Null until SetConfig runs, so a click before then raises Clicked with null.
        /// </summary>
        private ShipColorStyleConfig config;

        public void SetConfig(ShipColorStyleConfig _config)
        {
            config = _config;
            
            Name.text = _config.Name.LocalizedText;
            Image.sprite = _config.Image;
        }

        public void SetSelected(bool _val)
        {
            SelectedMarker.SetActive(_val);
        }
        
        public void onObjectReleased(GameObject _releasedObject)
        {
            Button.Clicked -= onButtonClicked;
        }

        public void Reset()
        {
            Button.Clicked += onButtonClicked;
        }

        private void onButtonClicked(TutorialAwareButton _tutorialAwareButton)
        {
            if (Clicked != null)
            {
                Clicked(config);
            }
        }
    }
}
