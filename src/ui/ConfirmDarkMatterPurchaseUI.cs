/*
 * Shows a buy-or-cancel confirmation for a dark matter purchase and reports the choice once
 * through Config.EndedCallback. Init fills the image, title, description and cost. Show hooks the
 * buy button to true and the click catcher to false. Reset restarts the input delay and registers
 * the back button as a cancel.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using aldetor.config;
using aldetor.util;
using aldetor.balancing;

namespace aldetor.ui {
    public class ConfirmDarkMatterPurchaseUI : IScreen, IPoolingAware {
        public class Config {
			public Action<bool> EndedCallback;

			public Sprite Image;

            public string Title;

            public string Description;

            public double Cost;
        }

		public Button ClickCatcher;

		public Button BuyButton;

		public Image Image;

		public Text Header;

        public Text Description;

        public Text Cost;

        private Config config;

        private float timeElapsed;

        /// <summary>
        /// Removes the listeners added in Show, so a pooled instance that is reused starts without
        /// old handlers.
        /// </summary>
        public void onObjectReleased(GameObject _releasedObject)
        {
			ClickCatcher.onClick.RemoveAllListeners();
			BuyButton.onClick.RemoveAllListeners();

            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        void OnDestroy()
        {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        public void Reset()
        {
            timeElapsed = 0.0f;

            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }

        /// <summary>
        /// Back counts as cancel, so it passes through the same delay and once-only check.
        /// </summary>
        void onBackButton()
        {
            onClickCatcher();
        }

        public override void Init(ScreenController _screenController, object _data)
        {
            this.config = _data as Config;
            if(this.config != null)
            {
                this.Image.sprite = this.config.Image;
                this.Header.text = this.config.Title;
                this.Description.text = this.config.Description;
                // Unlike the crystal dialog, the cost goes through GameUtil's number formatting.
                this.Cost.text = GameUtil.DoubleToFormatedString(this.config.Cost);
            }
        }

        public override void Show(bool _firstTime) {
			ClickCatcher.onClick.AddListener (onClickCatcher);
			BuyButton.onClick.AddListener (onBuyButton);
        }

        void Update() {
            timeElapsed += Time.deltaTime;
        }

        /// <summary>
        /// Answers that arrive before Update has accumulated 0.25 s since Reset are ignored, for
        /// example a tap at 0.1 s. The callback is nulled before it is invoked, so repeated taps
        /// cannot report twice.
        /// </summary>
        void callCallback(bool _val) {
            if(timeElapsed < 0.25f) {
                return;
            }

            if(this.config != null && this.config.EndedCallback != null) {
            	Action<bool> callback = this.config.EndedCallback;
                this.config.EndedCallback = null;
                callback(_val);
            }
        }

        void onBuyButton() {
            callCallback(true);
        }

        void onClickCatcher() {
            callCallback(false);
        }

		public override void FadeIn(Action _callback) {
			_callback();
		}

		public override void FadeOut(Action _callback) {
			_callback();
		}


		public override SerializableData Serialize () {
			return new SerializableData(1);
		}

		public override void Deserialize (SerializableData _data) {
			
		} 
    }
}
