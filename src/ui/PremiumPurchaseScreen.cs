/*
 * Shows a purchase confirmation that displays the bought amount and plays a start, loop and end
 * clip in turn. Init writes Config.Amount into ItemAmount. Show plays StartClip and hooks the
 * click catcher, and Update switches to LoopClip once StartClip stops. A click is accepted only
 * during Loop: it starts EndClip, and when that stops the state becomes Ended and EndedCallback
 * runs. onObjectReleased removes the listener Show added, so listeners don't pile up across pool
 * reuses.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class PremiumPurchaseScreen : IScreen, IPoolingAware
    {
        public class Config
        {
            public Action EndedCallback;
            public double Amount;
        }

        // will be set from the outside
        private Config config;

        // screen states
        private enum States
        {
            FadeIn,
            Loop,
            FadeOut,
            Ended
        }

        // specific ui that will be set from the eidtor
        [Header("Animations")]
        public AnimationClip StartClip;
        /// <summary>
        /// While in Loop, Update does nothing, so the screen waits there for a click whether or not
        /// LoopClip is still playing.
        /// </summary>
        public AnimationClip LoopClip;
        public AnimationClip EndClip;

        [Header("Item")] 
        public LocalizableText ItemAmount;

        /// <summary>
        /// Gets onButtonClicked in Show and loses all listeners in onObjectReleased.
        /// </summary>
        public Button ClickCatcher;

        // components
        private Animation animationComp;

        // current state
        private States state;

        void Awake()
        {
            animationComp = GetComponent<Animation>();
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            ClickCatcher.onClick.RemoveAllListeners();
        }

        public void Reset()
        {
            this.config = null;
            state = States.FadeIn;
        }

        public override void Init(ScreenController screenController, object _data)
        {
            config = _data as Config;

            if (config != null)
            {
                // Uses the double's default ToString. For example, 500 shows as "500" and 2.5 as
                // "2.5", with the current culture's decimal separator.
                ItemAmount.SetText(config.Amount.ToString());
            }
        }

        public override void Show(bool _firstTime)
        {
            state = States.FadeIn;

            // Show resets the state to FadeIn too, so a screen shown again restarts from the start
            // clip.
            animationComp.Play(StartClip.name);

            ClickCatcher.onClick.AddListener(onButtonClicked);
        }

        void Update()
        {
            if (state == States.FadeIn)
            {
                if (!animationComp.isPlaying)
                {
                    animationComp.Play(LoopClip.name);
                    state = States.Loop;
                }
            }
            else if (state == States.FadeOut)
            {
                // The state moves to Ended once EndClip stops, so EndedCallback is invoked once.
                if (!animationComp.isPlaying)
                {
                    state = States.Ended;
                    if (config != null && config.EndedCallback != null)
                    {
                        config.EndedCallback();
                    }
                }
            }
        }

        void onButtonClicked()
        {
            // Clicks during FadeIn, FadeOut or Ended are ignored, so the start clip can't be
            // skipped and the end clip can't be restarted.
            if (state == States.Loop)
            {
                animationComp.Play(EndClip.name);
                state = States.FadeOut;
            }
        }

        /// <summary>
        /// Screen-level fades finish at once; the visible transitions come from the clips driven by
        /// Show, Update and clicks.
        /// </summary>
        public override void FadeIn(Action _callback)
        {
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
        {
        }
    }
}
