/*
 * Handles the follow-up screen after a Yes answer on the rating popup. The rate button reports
 * Rate, and the click catcher or the device back button reports Yes. Reset registers the
 * back-button handler and Show attaches the button listeners. Pool release removes both, and
 * destruction removes the back-button handler. Both exits pop this screen and then report through
 * the EndedCallback in the Config given to Init, which RatingPopupScreen fills in when it pushes
 * this screen.
 */
using System;
using aldetor.util;
using UnityEngine.UI;
using UnityEngine;

namespace aldetor.ui {

    /////////////////////////////////////
    // RatingYesScreen 
    /////////////////////////////////////

    public class RatingYesScreen : IScreen, IPoolingAware {
        public Button RateButton;
        public Button ClickCatcher;

        private ScreenController screenController;
        private Config config;
        /////////////////////////////////////
        // Init 
        /////////////////////////////////////

        public override void Init(ScreenController _screenController, object _data) {
            this.screenController = _screenController;
            // Any other data type leaves config null, and both exits then close the screen without
            // reporting.
            this.config = _data as Config;
        }

        /////////////////////////////////////
        // onObjectReleased
        /////////////////////////////////////

        public void onObjectReleased(GameObject _releasedObject) {
            // Removes the listeners Show added, so a reused instance starts without the handlers
            // from its previous use.
            this.RateButton.onClick.RemoveAllListeners();
            this.ClickCatcher.onClick.RemoveAllListeners();
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        /////////////////////////////////////
        // OnDestroy
        /////////////////////////////////////

        void OnDestroy() {
            // Unregisters on destruction as well, for objects destroyed without being released to
            // the pool.
            Lifecycle.Instance.UnregisterBackButtonCallback(this.onBackButton);
        }

        /////////////////////////////////////
        // reset
        /////////////////////////////////////

        public void Reset() {
            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }

        /////////////////////////////////////
        // onBackButton
        /////////////////////////////////////

        private void onBackButton() {
            // A back press is handled like the click catcher and reports Yes, not Rate.
            this.onClickCatcher();
        }

        /////////////////////////////////////
        // Show 
        /////////////////////////////////////

        public override void Show(bool _firstTime) {
            this.RateButton.onClick.AddListener(onRateButton);
            this.ClickCatcher.onClick.AddListener(onClickCatcher);
        }

        /////////////////////////////////////
        // callEndedCallback
        /////////////////////////////////////

        private void callEndedCallback(RatingPopupScreen.RatingResult _result) {
            // Clearing the callback before invoking it limits it to one call per Config, even if
            // both exits fire.
            if (this.config != null && this.config.EndedCallback != null) {
                Action<RatingPopupScreen.RatingResult> callback = this.config.EndedCallback;
                this.config.EndedCallback = null;
                callback(_result);
            }
        }

        /////////////////////////////////////
        // onClickCatcher 
        /////////////////////////////////////

        private void onClickCatcher() {
            // Closing without rating still reports Yes, the answer already given on the popup.
            this.screenController.PopScreen();

            this.callEndedCallback(RatingPopupScreen.RatingResult.Yes);
        }

        /////////////////////////////////////
        // onRateButton 
        /////////////////////////////////////

        private void onRateButton() {
            // Pops first and then reports Rate; what happens after that is up to the callback.
            this.screenController.PopScreen();

            this.callEndedCallback(RatingPopupScreen.RatingResult.Rate);
        }

        /////////////////////////////////////
        // FadeIn 
        /////////////////////////////////////

        public override void FadeIn(Action _callback) {
            // Completes at once; this screen has no fade animation.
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
            // There is no state to save, matching the empty Deserialize.
            return new SerializableData(1);
        }

        /////////////////////////////////////
        // Deserialize 
        /////////////////////////////////////

        public override void Deserialize(SerializableData _data) {
        }

        /////////////////////////////////////
        // Config 
        /////////////////////////////////////

        public class Config {
            public Action<RatingPopupScreen.RatingResult> EndedCallback;    
        }
    }
}
