/*
 * Handles the follow-up screen after a No answer on the rating popup. The support button reports
 * Mail, and the click catcher or the device back button reports No. Reset registers the
 * back-button handler and Show attaches the button listeners. Pool release removes both, and
 * destruction removes the back-button handler. Each exit pops this screen first and then passes
 * the result to the EndedCallback from the Config given to Init. Fades complete at once.
 */
using System;
using aldetor.util;
using UnityEngine.UI;
using UnityEngine;

namespace aldetor.ui {

    /////////////////////////////////////
    // RatingNoScreen 
    /////////////////////////////////////

    public class RatingNoScreen : IScreen, IPoolingAware {
        public Button SupportButton;
        public Button ClickCatcher;

        private ScreenController screenController;
        private Config config;

        /////////////////////////////////////
        // Init 
        /////////////////////////////////////

        public override void Init(ScreenController _screenController, object _data) {
            this.screenController = _screenController;
            // Data that is missing or of another type leaves config null, and the screen then
            // closes without reporting a result.
            this.config = _data as Config;
        }

        /////////////////////////////////////
        // onObjectReleased
        /////////////////////////////////////

        public void onObjectReleased(GameObject _releasedObject) {
            // Removes the listeners Show added, so a reused instance starts without the handlers
            // from its previous use.
            this.SupportButton.onClick.RemoveAllListeners();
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
            // A back press is handled like the click catcher and reports No.
            this.onClickCatcher();
        }

        /////////////////////////////////////
        // Show 
        /////////////////////////////////////

        public override void Show(bool _firstTime) {
            this.ClickCatcher.onClick.AddListener(onClickCatcher);
            this.SupportButton.onClick.AddListener(onSupportButton);
        }

        /////////////////////////////////////
        // callEndedCallback
        /////////////////////////////////////

        private void callEndedCallback(RatingPopupScreen.RatingResult _result) {
            // The callback is cleared before it is invoked, so it fires at most once per Config
            // even if another exit runs later.
            if (this.config != null && this.config.EndedCallback != null) {
                Action<RatingPopupScreen.RatingResult> callback = this.config.EndedCallback;
                this.config.EndedCallback = null;
                callback(_result);
            }
        }

        /////////////////////////////////////
        // onSupportButton 
        /////////////////////////////////////

        private void onSupportButton() {
            // Pops first and then reports Mail; the click catcher uses the same order.
            this.screenController.PopScreen();

            this.callEndedCallback(RatingPopupScreen.RatingResult.Mail);
        }

        /////////////////////////////////////
        // onClickCatcher 
        /////////////////////////////////////

        private void onClickCatcher() {
            this.screenController.PopScreen();

            this.callEndedCallback(RatingPopupScreen.RatingResult.No);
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
            // Stores no state of its own, and Deserialize reads nothing back.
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
            /// <summary>
            /// Receives the final result; RatingPopupScreen copies its own callback here when it
            /// pushes this screen.
            /// </summary>
            public Action<RatingPopupScreen.RatingResult> EndedCallback;
        }
    }
}
