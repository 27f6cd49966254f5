/*
 * Draws a highlight that pulses by growing from MinScale to MaxScale while fading out, then pauses
 * and repeats. While active, Update moves the object under HighlightLayer and advances a
 * ValueEasing from 0 to 1 over Duration. The eased value maps to alpha 1−f and to a lerped scale;
 * after each pulse it waits Pause seconds before building a new easing. When no longer active, the
 * parent and local transform captured in Awake are restored, either in Update or right away in
 * SetHighlight.
 */
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    [RequireComponent(typeof(CanvasGroup))]
    public class PulsingHighlight : Highlight
    {
        private CanvasGroup canvasComp;

        public Transform HighlightLayer;

        public Vector2 MinScale;
        public Vector2 MaxScale;
        public aldetor.util.SplineEasing Easing;
        public float Duration;
        public float Pause;
        /// <summary>
        /// When true, active turns false after the first pulse, and the next Update takes the
        /// restore branch.
        /// </summary>
        public bool OneTimePules;

        private bool active;
        private bool waiting;
        private float waitingTime;

        private aldetor.util.ValueEasing easing;
        private Transform originalParent;
        private Vector3 originalLocalPosition;
        private Quaternion originalLocalRotation;
        private Vector3 originalLocalScale;

        public PulsingHighlight() { }

        /// <summary>
        /// Fetched lazily so Update and SetHighlight work even if called before Awake. It also
        /// turns off raycast blocking and interaction, so the highlight doesn't catch input meant
        /// for what lies beneath.
        /// </summary>
        private CanvasGroup ensureCanvasGroup()
        {
            if(canvasComp == null)
            {
                canvasComp = GetComponent<CanvasGroup>();
                canvasComp.blocksRaycasts = false;
                canvasComp.interactable = false;
            }

            return canvasComp;
        }

        void Awake()
        {
            ensureCanvasGroup();
            // Captured once; every restore returns to these values.
            originalParent = transform.parent;
            originalLocalPosition = transform.localPosition;
            originalLocalRotation = transform.localRotation;
            originalLocalScale = transform.localScale;

            // active is false at Awake unless SetHighlight(true) ran first, so the object normally
            // starts hidden.
            gameObject.SetActive(active);
            SetHighlight(active);
        }

        void Update()
        {
            if(active)
            {
                if(transform.parent == originalParent && HighlightLayer != null)
                {
                    // worldPositionStays true keeps the highlight in the same place while it moves
                    // into the separate layer.
                    transform.SetParent(HighlightLayer, true);
                }

                if(easing != null)
                {
                    easing.Increase(Time.deltaTime);

                    float f = easing.Current;

                    CanvasGroup canvasGroup = ensureCanvasGroup();
                    // For example, with a current value of 0.25 and MinScale (1,1), MaxScale
                    // (2,2), alpha is 0.75 and the scale (1.25, 1.25, 1).
                    canvasGroup.alpha = 1f - f;

                    float x = Mathf.Lerp(MinScale.x, MaxScale.x, f);
                    float y = Mathf.Lerp(MinScale.y, MaxScale.y, f);
                    transform.localScale = new Vector3(x, y, 1f);

                    if(easing.EndReached)
                    {
                        easing = null;
                        waiting = true;
                        // Pause is counted from the end of each pulse.
                        waitingTime = 0f;

                        if(OneTimePules)
                        {
                            active = false;
                        }
                    }
                }

                if(waiting)
                {
                    waitingTime += Time.deltaTime;
                    if(waitingTime >= Pause)
                    {
                        // Each new pulse restarts the easing at 0.
                        easing = new util.ValueEasing(0f, 1f, Duration, Easing);
                        waiting = false;
                    }
                }
            }
            else
            {
                if (transform.parent != originalParent && HighlightLayer != null)
                {
                    transform.SetParent(originalParent);
                    transform.localPosition = originalLocalPosition;
                    transform.localRotation = originalLocalRotation;
                    transform.localScale = originalLocalScale;
                }
            }
        }

        public override bool State
        {
            get { return active; }
        }

        public override void SetHighlight(bool _on)
        {
            if(_on && !active)
            {
                active = true;
                gameObject.SetActive(true);
                // The scale starts at one, not MinScale, until the first Update applies the eased
                // value.
                transform.localScale = Vector3.one;
                CanvasGroup canvasGroup = ensureCanvasGroup();
                canvasGroup.alpha = 1f;
                easing = new util.ValueEasing(0f, 1f, Duration, Easing);
            }

            if(!_on && active)
            {
                easing = null;
                active = false;
                // A deactivated object gets no Update, so the parent and transform are restored
                // here rather than in Update.
                if (transform.parent != originalParent && HighlightLayer != null)
                {
                    transform.SetParent(originalParent);
                    transform.localPosition = originalLocalPosition;
                    transform.localRotation = originalLocalRotation;
                    transform.localScale = originalLocalScale;
                }
                gameObject.SetActive(false);
            }
        }
    }
}
