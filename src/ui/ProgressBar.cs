/*
 * Animates a fill rectangle's width as a fraction of FillSize.x. Reset sets the width at once and
 * drops any animation, SetProgress starts a 0.2 second linear easing toward a new fraction, and
 * Update advances that easing each frame until it ends.
 */
using UnityEngine;
using aldetor.util;

namespace aldetor.ui {
    /////////////////////////////////////
    // ProgressBar 
    /////////////////////////////////////

    public class ProgressBar : MonoBehaviour {
        public Vector2 FillSize;
        public RectTransform Fill;
        private ValueEasing easing;
        private float resetVal;

        /////////////////////////////////////
        // Reset 
        /////////////////////////////////////

        public void Reset(float _val) {
            // Width is the fraction times FillSize.x, so 0.5 with a FillSize.x of 200 gives 100.
            this.Fill.sizeDelta = new Vector2(_val * this.FillSize.x, this.FillSize.y);
            this.resetVal = _val;
            this.easing = null;
        }

        /////////////////////////////////////
        // SetProgress 
        /////////////////////////////////////

        public void SetProgress(float _progress) {
            float start = this.resetVal;
            // Starting from the easing's current value keeps the bar from jumping back to the
            // reset value when a new target arrives mid-animation.
            if (this.easing != null) {
                start = this.easing.Current;
            }
            this.easing = new ValueEasing(start, _progress, 0.2f, SplineEasing.Linear);
        }

        /////////////////////////////////////
        // Update 
        /////////////////////////////////////

        void Update() {
            if (easing != null && easing.EndReached == false) {
                easing.Increase(Time.deltaTime);
                this.Fill.sizeDelta = new Vector2(easing.Current * FillSize.x, this.FillSize.y);
            }
        }
    }
}
