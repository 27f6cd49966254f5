/*
 * Shows a count as text plus a fill bar whose width is the current-to-max ratio of Size.x. The
 * width is set at once, set full for the maxed state, or eased over time. TweenValues writes the
 * final text immediately and stores an easing and a callback. Update drives the width from that
 * easing and, at its end, clears the easing and fires the callback once. Pool release and Reset
 * drop a running easing without firing the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using aldetor.util;

namespace aldetor.ui {

    /////////////////////////////////////
    // ProgressBarWithText
    /////////////////////////////////////
    
    public class ProgressBarWithText : MonoBehaviour, IPoolingAware {
        public RectTransform Fill;
        public Vector2 Size;
        public Text Text;

        private ValueEasing easing;
        private Action easingEndedCallback;

        /////////////////////////////////////
        // SetValues
        /////////////////////////////////////

        public void SetValues(int _current, int _max) {
            this.Text.text = _current + " / " + _max;
            // Float division gives the ratio: 3 of 4 yields 0.75, so a Size.x of 200 gives a width
            // of 150.
            this.Fill.sizeDelta = new Vector2(Size.x * ((float)_current / _max), this.Size.y);
        }

        /////////////////////////////////////
        // SetMaxed
        /////////////////////////////////////

        public void SetMaxed() {
            this.Text.text = "MAX";
            this.Fill.sizeDelta = Size;
        }

        /////////////////////////////////////
        // TweenValues
        /////////////////////////////////////

        public void TweenValues(int _current, int _to, int _max, float _duration, Action _callback) {
            this.Text.text = _to + " / " + _max;
            
            float from = (float)_current / (float)_max;
            float to = (float)_to / (float)_max;

            // Fractions rather than counts are eased, so Update can map the easing's value
            // straight onto Size.x.
            this.easing = new ValueEasing(from, to, _duration, SplineEasing.QuadOut);
            this.easingEndedCallback = _callback;
        }

        /////////////////////////////////////
        // Update
        /////////////////////////////////////

        void Update() {
            if (this.easing != null) {
                this.easing.Increase(Time.deltaTime);
                this.Fill.sizeDelta = new Vector2(Size.x * this.easing.Current, this.Size.y);

                if (this.easing.EndReached) {
                    this.easing = null;

                    // The callback field is cleared before the callback runs, so a callback that
                    // starts a new tween keeps its own new callback.
                    Action callback = this.easingEndedCallback;
                    this.easingEndedCallback = null;

                    if (callback != null) {
                        callback();
                    }
                }
            }
        }

        /////////////////////////////////////
        // onObjectReleased 
        /////////////////////////////////////

        public void onObjectReleased(GameObject _releasedObject) {
            this.easing = null;
        }

        /////////////////////////////////////
        // Reset 
        /////////////////////////////////////

        public void Reset() {
            this.easing = null;
        }
    }
}
