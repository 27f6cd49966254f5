/*
 * Runs the first step of a rating prompt. The Yes and No buttons pop this screen and push a
 * follow-up screen, YesScreen or NoScreen, which inherits the EndedCallback. The click catcher and
 * the back button close the popup with NoAnswer, but only once more than one second has passed
 * since Reset or Show. Reset registers the back-button handler and Show attaches the listeners,
 * and pool release undoes both. The caller gets its result either from here or, after Yes or No,
 * from the follow-up screen.
 */
using System;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {

    /////////////////////////////////////
    // RatingPopupScreen 
    /////////////////////////////////////

    public class RatingPopupScreen : IScreen, IPoolingAware {
        /// <summary>
        /// These are the follow-up screens pushed by the Yes and No buttons. Each gets its own new
        /// Config that carries the same callback.
        /// </summary>
        public IScreen YesScreen;
        public IScreen NoScreen;

        public Button ClickCatcher;
        public Button YesButton;
        public Button NoButton;

        private ScreenController screenController;
        private Config config;

        /// <summary>
        /// Seconds since the last Reset or Show. It lets the popup ignore dismiss presses made just
        /// after it appears.
        /// </summary>
        private float timeElapsed;

        /// <summary>
        /// Explicit values keep each result's integer fixed even if the members are reordered.
        /// </summary>
        public enum RatingResult {
            NoAnswer = 0,
            Yes = 1,
            No = 2,
            Rate = 3,
            Mail = 4
        }

        /////////////////////////////////////
        // Init 
        /////////////////////////////////////

        public override void Init(ScreenController _screenController, object _data) {
            this.screenController = _screenController;
            // When data is not a Config, config stays null, and no result is reported from here or
            // from a follow-up screen.
            this.config = _data as Config;
        }

        /////////////////////////////////////
        // onObjectReleased
        /////////////////////////////////////

        public void onObjectReleased(GameObject _releasedObject) {
            this.YesButton.onClick.RemoveAllListeners();
            this.NoButton.onClick.RemoveAllListeners();
            this.ClickCatcher.onClick.RemoveAllListeners();

            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        /////////////////////////////////////
        // OnDestroy
        /////////////////////////////////////

        void OnDestroy() {
            Lifecycle.Instance.UnregisterBackButtonCallback(this.onBackButton);
        }

        /////////////////////////////////////
        // reset
        /////////////////////////////////////

        public void Reset() {
            this.timeElapsed = 0f;
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }

        /////////////////////////////////////
        // onBackButton
        /////////////////////////////////////

        private void onBackButton() {
            this.onClickCatcher();
        }

        /////////////////////////////////////
        // Show 
        /////////////////////////////////////

        public override void Show(bool _firstTime) {
            // Reset in both Reset and Show, so the one-second guard counts from when the popup is
            // shown.
            this.timeElapsed = 0f;

            this.YesButton.onClick.AddListener(onYesButton);
            this.NoButton.onClick.AddListener(onNoButton);
            this.ClickCatcher.onClick.AddListener(onClickCatcher);
        }


        /////////////////////////////////////
        // callEndedCallback
        /////////////////////////////////////

        private void callEndedCallback(RatingResult _result) {
            if (this.config != null && this.config.EndedCallback != null) {
                Action<RatingResult> callback = this.config.EndedCallback;
                // Cleared before invoking, so the result is reported at most once per Config.
                this.config.EndedCallback = null;
                callback(_result);
            }
        }

        /////////////////////////////////////
        // onClickCatcher 
        /////////////////////////////////////

        private void onClickCatcher() {
            // Presses within the first second are ignored and the popup stays open; 0.4 seconds
            // elapsed, for example, does nothing.
            if (this.timeElapsed > 1f) {
                this.screenController.PopScreen();
                this.callEndedCallback(RatingResult.NoAnswer);
            }
        }

        /////////////////////////////////////
        // onYesButton 
        /////////////////////////////////////

        private void onYesButton() {
            this.screenController.PopScreen();

            // A new Config is built for the next screen and only the callback reference is passed
            // on, so the next screen reports the result instead of this one.
            RatingYesScreen.Config config = new RatingYesScreen.Config();
            if (this.config != null) {
                config.EndedCallback = this.config.EndedCallback;
            }

            this.screenController.PushScreen(this.YesScreen, config);
        }

        /////////////////////////////////////
        // onNoButton 
        /////////////////////////////////////

        private void onNoButton() {
            this.screenController.PopScreen();

            RatingNoScreen.Config config = new RatingNoScreen.Config();
            if (this.config != null) {
                config.EndedCallback = this.config.EndedCallback;
            }

            this.screenController.PushScreen(this.NoScreen, config);
        }

        /////////////////////////////////////
        // FadeIn 
        /////////////////////////////////////

        public override void FadeIn(Action _callback) {
            // There is no fade, so the callback completes at once.
            _callback();
        }

        /////////////////////////////////////
        // FadeOut 
        /////////////////////////////////////

        public override void FadeOut(Action _callback) {
            _callback();
        }

        /////////////////////////////////////
        // Serialize 
        /////////////////////////////////////

        public override SerializableData Serialize() {
            // Stores no state, and Deserialize below reads nothing back.
            return new SerializableData(1);
        }

        /////////////////////////////////////
        // Deserialize 
        /////////////////////////////////////

        public override void Deserialize(SerializableData _data) {
        }

        /////////////////////////////////////
        // Update 
        /////////////////////////////////////

        void Update() {
            // Advances the guard timer that onClickCatcher checks.
            timeElapsed += Time.deltaTime;
        }

        /////////////////////////////////////
        // Config 
        /////////////////////////////////////

        public class Config {
            public Action<RatingResult> EndedCallback;
        }
    }
}
