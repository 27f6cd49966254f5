/*
 * Shows the dimension jump summary and lets the player pick no jump, a free jump or a paid premium
 * jump. The choice is reported once as a DDRiveResult through Config.EndedCallback. Reset clears
 * the old config and hooks the click catcher and back button to NoJump. Init fills the stats from
 * Config, hooks both jump buttons and enables each one only once the player's current sector
 * reaches its unlock sector in GlobalConfig. The premium button checks the diamond balance itself
 * and opens the not-enough-crystals dialog instead of answering when the balance is short.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using aldetor.config;
using aldetor.util;
using aldetor.balancing;

namespace aldetor.ui {
    public class ConfirmDimensionJumpUI : IScreen, IPoolingAware {
        /// <summary>
        /// NoJump is sent on cancel; the other two are sent by the two jump buttons.
        /// </summary>
        public enum DDRiveResult {
        	NoJump,
        	FreeJump,
        	PremiumJump
        }

		/// <summary>
		/// Built by the shop's jump button with the rewards already computed; this screen only
		/// displays those numbers.
		/// </summary>
		public class Config {
			public Action<DDRiveResult> EndedCallback;

			public double CollectedDarkMatter;

			public int BossCount;

			public int PremiumSector;
			public double PremiumCost;

			public double DarkMatterAmount;

			public double MissileStormAmount;

			public double CreditAmount;

			public int CurrentSector;

			public double CurrentBonus;

			public int NextSector;

			public double NextBonus;
		}

		public Button ClickCatcher;

        [Header("Stats")]
		public Text CollectedDarkMatter;

		public Text BossCount;

		public LocalizableText DarkMatterAmount;

		public LocalizableText MissileStormAmount;

		public LocalizableText CreditsAmount;

		public LocalizableText CurrentSector;

		public LocalizableText CurrentBonus;

		public LocalizableText NextSector;

		public LocalizableText NextBonus;

		[Header("Free Jump")]
		public Button JumpButton;

		public LocalizableText JumpUnlockText;

		[Header("Premium Jump")]
		public Button PremiumJumpButton;

		public LocalizableText PremiumJumpUnlockText;

		public LocalizableText PremiumJumpSector;

		public LocalizableText PremiumJumpCost;


		private Config config;

        public void onObjectReleased (GameObject _releasedObject) {
			ClickCatcher.onClick.RemoveAllListeners();
            JumpButton.onClick.RemoveAllListeners();
            PremiumJumpButton.onClick.RemoveAllListeners();

            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        void OnDestroy () {
            Lifecycle.Instance.UnregisterBackButtonCallback(onBackButton);
        }

        public void Reset () {
            // With config cleared, a reused instance cannot report to the previous caller before
            // Init supplies a new Config.
            this.config = null;

            ClickCatcher.onClick.AddListener(()=>onClickCatcher());

            Lifecycle.Instance.RegisterBackButtonCallback(onBackButton);
        }

        void onBackButton () {
            onClickCatcher();
        }

        public override void Init (ScreenController screenController, object _data) {
            this.config = _data as Config;
            if(this.config != null) {
            	this.CollectedDarkMatter.text = GameUtil.DoubleToFormatedString(this.config.CollectedDarkMatter);

            	// BossCount is an int widened to double so the shared formatter can be used.
            	this.BossCount.text = GameUtil.DoubleToFormatedString(this.config.BossCount);

            	this.DarkMatterAmount.SetText(GameUtil.DoubleToFormatedString(this.config.DarkMatterAmount));
            	this.MissileStormAmount.SetText(GameUtil.DoubleToFormatedString(this.config.MissileStormAmount));
            	this.CreditsAmount.SetText(GameUtil.DoubleToFormatedString(this.config.CreditAmount));

            	this.CurrentSector.SetText(this.config.CurrentSector);
            	this.CurrentBonus.SetText(GameUtil.DoubleFactorToFormatedstring(this.config.CurrentBonus));

            	this.NextSector.SetText(this.config.NextSector);
            	this.NextBonus.SetText(GameUtil.DoubleFactorToFormatedstring(this.config.NextBonus));

                this.PremiumJumpSector.SetText(GameUtil.DoubleToFormatedString(this.config.PremiumSector));
                this.PremiumJumpCost.SetText(GameUtil.DoubleToFormatedString(this.config.PremiumCost));
            }

			JumpButton.onClick.AddListener(()=>onJumpButton());
            PremiumJumpButton.onClick.AddListener(()=>onPremiumJumpButton());

			// With UnlockSector 10, a player in sector 9 sees a disabled free-jump button and a
			// player in sector 10 an enabled one. The premium button follows PremiumUnlockSector
			// the same way.
			this.JumpButton.interactable = GameProgressManager.Instance.CurrentSector >= GlobalConfig.Instance.DDrive.UnlockSector;
            this.PremiumJumpButton.interactable = GameProgressManager.Instance.CurrentSector >= GlobalConfig.Instance.DDrive.PremiumUnlockSector;

            this.JumpUnlockText.SetText(aldetor.config.GlobalConfig.Instance.DDrive.UnlockSector);
            this.PremiumJumpUnlockText.SetText(aldetor.config.GlobalConfig.Instance.DDrive.PremiumUnlockSector);
        }

        void onPremiumJumpButton () {
            // The balance is only checked here; the diamonds are spent by the caller's callback.
            // If the balance is short, the dialog stays open and shows the difference: a cost of
            // 100 with 30 diamonds shows 70.
            if(WalletManager.Instance.Diamonds >= this.config.PremiumCost) {
                callEndedCallback(DDRiveResult.PremiumJump);
            } else {
                ShopHelper.Instance.ShowNotEnoughCrystalls(this.config.PremiumCost - WalletManager.Instance.Diamonds);
            }
        }

        public override void Show (bool _firstTime) {}

        void onJumpButton() {
            callEndedCallback(DDRiveResult.FreeJump);
        }

        void onClickCatcher() {
            // Cancel, whether by tap or back button, is refused while the tutorial disallows the
            // click catcher.
            if(TutorialManager.Instance.IsButtonAllowed("ClickCatcher")) {
                callEndedCallback(DDRiveResult.NoJump);
            }
        }

        /// <summary>
        /// The callback is cleared before it runs, so only the first answer per Config is reported.
        /// </summary>
        void callEndedCallback(DDRiveResult _val) {
            if(this.config != null && this.config.EndedCallback != null) {
                Action<DDRiveResult> callback = this.config.EndedCallback;
                this.config.EndedCallback = null;
                callback(_val);
            }
        }

        public override void FadeIn (Action _callback) {
            _callback();
        }

        public override void FadeOut (Action _callback) {
            _callback();
        }

        public override SerializableData Serialize () {
            return new SerializableData(1);
        }

        public override void Deserialize (SerializableData _data) {}
    }
}
