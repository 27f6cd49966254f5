/*
 * MonoBehaviour that, on Start, reads reward amounts and their transaction callbacks from
 * InterSceneContext by key and builds a reward-screen config from them. It then fades the canvas
 * to transparent and, once that fade completes, pushes RewardScreen with the config. When the
 * screen signals that it has ended, the canvas fades to black and the lifecycle then switches to
 * the Level state. Update only counts time and clears the active flag once Duration has passed.
 */
using UnityEngine;
using System;

namespace aldetor.util
{
    public class TimedSceneSwitch : MonoBehaviour
    {
        public aldetor.ui.IScreen RewardScreen;
        public float Duration;
        public String Scene;

        private float timeElapsed;
        private bool active;

        public TimedSceneSwitch() {
            
        }

        void Start()
        {
            active = true;
            
            aldetor.ui.DimensionRewardScreen.Config config = new aldetor.ui.DimensionRewardScreen.Config();
            // Each Get call passes a second argument of 0 or an empty action along with its key.
            config.DarkMatter = aldetor.InterSceneContext.Instance.Get<double>("ASC_DARKMATTER", 0);
            config.DarkMatterTransaction = aldetor.InterSceneContext.Instance.Get<Action>("ASC_DARKMATTER_TRANSACTION", delegate () { return; });
            config.Credits = aldetor.InterSceneContext.Instance.Get<double>("ASC_CREDITS", 0);
            config.CreditsTransaction = aldetor.InterSceneContext.Instance.Get<Action>("ASC_CREDITS_TRANSACTION", delegate () { return; });
            config.MissileStorms = aldetor.InterSceneContext.Instance.Get<double>("ASC_MISSILESTORM", 0);
            config.MissileStormTransaction = aldetor.InterSceneContext.Instance.Get<Action>("ASC_MISSILESTORM_TRANSACTION", delegate () { return; });
            // Runs when the reward screen ends. The state switch sits inside the fade's completion
            // callback, so it happens only after the half-second fade to black.
            config.EndedCallback = delegate ()
            {
                ui.CanvasFader.Instance.FadeToBlack(0.5f, delegate ()
                {
                    aldetor.Lifecycle.Instance.switchState(aldetor.Lifecycle.LifecycleState.Level);
                });
            };
            // The screen is pushed only after the half-second fade to transparent completes, not
            // at once in Start.
            ui.CanvasFader.Instance.FadeToTransparent(0.5f, delegate ()
            {
                ui.ScreenController.UiFxInstance.PushScreen(RewardScreen, config);
            });

        }

        // Update is called once per frame
        void Update()
        {
            // timeElapsed keeps growing every frame, and active switches from true to false only
            // once, on the first frame where the total reaches Duration.
            this.timeElapsed += Time.deltaTime;
            if (this.active && this.timeElapsed >= this.Duration)
            {
                this.active = false;
            }
        }
    }
}
