/*
 * Shows a blocking prompt with the cloud save's highest sector and dimension; the player continues
 * only through UpdateButton, which runs the config's EndedCallback. The back-button handler is
 * registered but empty, so back does not dismiss the prompt. Listeners are added in Show and
 * removed when the pooled object is released.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class NewSavegameScreen : IScreen, IPoolingAware
    {
        public Button UpdateButton;
        public LocalizableText CloudStateText;
        
        private Config config;

        public class Config
        {
            public Action EndedCallback;
            public string CloudHighestSector;
            public string CloudDimension;
        }

        #region IPoolingAware implementation
        public void onObjectReleased(GameObject _releasedObject)
        {
            UpdateButton.onClick.RemoveAllListeners();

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
        #endregion

        #region IScreen implementation
        /// <summary>
        /// Left empty on purpose: pressing back leaves the prompt open.
        /// </summary>
        private void onBackButton()
        {
            //nothing
        }

        public override void Init(ScreenController _screenController, object _data)
        {
            config = _data as Config;
        }
        public override void Show(bool _firstTime)
        {
            UpdateButton.onClick.AddListener(onUpdateButton);

            if (config != null)
            {
                CloudStateText.SetText(config.CloudHighestSector, config.CloudDimension);
            }
        }

        private void onUpdateButton()
        {
            // Without a config or callback, the tap does nothing.
            if (config != null && config.EndedCallback != null)
            {
                config.EndedCallback();
            }
        }

        public override void FadeIn(Action _callback)
        {
            // Shows and hides without animation by continuing at once.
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
        {}
        #endregion
    }
}
