/*
 * Shows a yes/no purchase confirmation and reports the answer once through the caller's callback.
 * Init copies the Config into the labels and picks which icon to show. Show wires the buy button
 * to true and the click catcher to false, and the back button, registered in Reset, also counts as
 * a cancel. Reset must run before use: it restarts the timer that blocks answers for the first
 * quarter second and registers the back handler. onObjectReleased and OnDestroy undo that wiring.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using aldetor.config;
using aldetor.util;
using aldetor.balancing;

namespace aldetor.ui {
    public class ConfirmCrystalPurchaseUI : IScreen, IPoolingAware {
        /// <summary>
        /// Filled by the caller and passed as Init's data; EndedCallback receives true for buy and
        /// false for cancel.
        /// </summary>
        public class Config {
			public Action<bool> EndedCallback;

            public Sprite Image;

            public bool DarkMatter;

            public bool Credits;

            public string Title;

            public string Description;

            public double Cost;
        }

		public Button ClickCatcher;

		public Button BuyButton;

		public Image Image;

		public Image CreditsImage;

		public Image DarkMatterImage;

		public Text Header;

        public Text Description;

        public Text Cost;

        private Config config;

        private float timeElapsed;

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
                // The generic image shows only when neither flag is set: Credits=true alone shows
                // just the credits icon, and both flags true show both special icons.
                this.Image.gameObject.SetActive(!this.config.Credits && !this.config.DarkMatter);
                this.CreditsImage.gameObject.SetActive(this.config.Credits);
                this.DarkMatterImage.gameObject.SetActive(this.config.DarkMatter);
                this.Header.text = this.config.Title;
                this.Description.text = this.config.Description;
                // Cost is written with plain double.ToString, without the game's number
                // formatting.
                this.Cost.text = this.config.Cost.ToString();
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
        /// A tap within 0.25 s of Reset is dropped but leaves the callback in place, so a later tap
        /// still answers. The callback is cleared before it runs, so a second tap or a back press
        /// afterwards does nothing.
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
