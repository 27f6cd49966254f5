/*
 * Shows a respawn overlay that follows the player ship on screen and fires two callbacks in order.
 * Each frame it moves itself to the ship's screen position. After PlayerSpawnDelay seconds in
 * FadeIn it calls ShowPlayerCallback and switches to FadeOut. Once the Animation component stops
 * playing it calls EndedCallback and parks in Completed. Init and Reset both put the timer and
 * state back at their start, so a reused pooled instance counts the delay again from zero.
 */
using aldetor.util;
using System;
using UnityEngine;

namespace aldetor.ui
{
    [RequireComponent(typeof(Animation))]
    public class PlayerRespawnScreen : IScreen, IPoolingAware
    {
        /// <summary>
        /// Seconds spent in FadeIn before ShowPlayerCallback fires. The test is strictly
        /// greater-than, so with 1.5 the callback fires on the first frame where the accumulated
        /// time passes 1.5.
        /// </summary>
        public float PlayerSpawnDelay;

        public class Config
        {
            public Action ShowPlayerCallback;
            public Action EndedCallback;
        }

        // will be set from the outside
        private Config config;

        // screen states
        private enum State
        {
            FadeIn,
            /// <summary>
            /// The explicit 2 makes Completed equal 3. States are only compared with each other,
            /// never by number.
            /// </summary>
            FadeOut = 2,
            Completed
        }

        // components
        private Animation animationComp;

        // state handling
        private State state;
        private float timeElapsed;

        private CachedCamera cahcedCam = new CachedCamera();
        
        public PlayerRespawnScreen() { }

        void Awake()
        {
            animationComp = GetComponent<Animation>();
        }

        public override void Init(ScreenController screenController, object _data)
        {
            config = _data as Config;
            timeElapsed = 0;
            state = State.FadeIn;
        }

        public void onObjectReleased(GameObject _releasedObject)
        {

        }

        public void Reset()
        {
            this.config = null;

            state = State.FadeIn;
            timeElapsed = 0;
        }

        public override void Show(bool _firstTime)
        {

        }

        void Update()
        {
            if(ShipManager.Instance.PlayerShip != null)
            {
                // The main camera maps the ship's world position to screen coordinates. With no
                // ship, the overlay stays where it was.
                transform.position = cahcedCam.Main.WorldToScreenPoint(ShipManager.Instance.PlayerShip.transform.position);
            }

            if (state == State.FadeIn)
            {
                timeElapsed += Time.deltaTime;
                if (timeElapsed > PlayerSpawnDelay)
                {
                    // Without a config or a ShowPlayerCallback, the state never leaves FadeIn and
                    // the timer keeps growing, so EndedCallback is never reached.
                    if (config != null && config.ShowPlayerCallback != null)
                    {
                        config.ShowPlayerCallback();
                        state = State.FadeOut;
                    }
                }
            }

            // This is not an else-if, so FadeOut is checked in the same frame the state switches.
            // If the animation is not playing then, EndedCallback runs in the same Update as
            // ShowPlayerCallback.
            if (state == State.FadeOut)
            {
                if (!animationComp.isPlaying)
                {
                    if (config != null && config.EndedCallback != null)
                    {
                        config.EndedCallback();
                    }
                    state = State.Completed;
                }
            }
        }

        /// <summary>
        /// Screen fades complete at once by calling the callback synchronously.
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
