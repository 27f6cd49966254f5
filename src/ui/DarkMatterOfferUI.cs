/*
 * Shop card that sells a dark matter package for diamonds, limited to MaxBuyPerDay purchases a
 * day. Reset computes the package size from AmountFactor through WalletManager, fills the labels,
 * hooks the buy button and follows boost changes so the amount is recalculated. Update refreshes
 * the countdown to local midnight and the remaining purchase count every frame. A purchase goes
 * through a limit check, a diamond check and a confirmation dialog, then the spend, credit, reward
 * effect and save.
 */
using UnityEngine;
using System;
using aldetor.util;
using UnityEngine.UI;
using aldetor.balancing;

namespace aldetor.ui {
	public class DarkMatterOfferUI : MonoBehaviour, IPoolingAware {
		public Button BuyButton;

        public Text Price;

        public Text Amount;

        public LocalizableText TimeLeft;

        public LocalizableText Timer;

        public double AmountFactor;

        public double Cost;

        public int MaxBuyPerDay;

        private double dmAmount;
		
		void Start() {

        }

        void updateTimer() {
            DateTime now = DateTime.Now;
            // The target is the next local midnight: at 22:30 the countdown is given 5400 seconds.
            DateTime desired = new DateTime(now.Year, now.Month, now.Day).AddDays(1);

            Timer.SetText(GameUtil.DoubleToCountdownString(desired.Subtract(now).TotalSeconds));
        }

        void Update() {
            updateTimer();
            updateButton();
        }

		public void onObjectReleased(GameObject _releasedObject)
		{
			BuyButton.onClick.RemoveAllListeners ();
            BoostManager.Instance.BoostsUpdated -= onBoostsUpdated;
		}

		void OnDestroy() {
			BoostManager.Instance.BoostsUpdated -= onBoostsUpdated;
		}

		public void Reset()
        {
            updateTimer();
            dmAmount = WalletManager.Instance.GetDarkMatterPackageAmount(this.AmountFactor);
            this.Amount.text = GameUtil.DoubleToFormatedString(dmAmount);
            this.Price.text = this.Cost.ToString();

            this.BuyButton.onClick.AddListener(onBuyButton);

            updateButton();

            BoostManager.Instance.BoostsUpdated += onBoostsUpdated;
        }

        void onBoostsUpdated() {
            dmAmount = WalletManager.Instance.GetDarkMatterPackageAmount(this.AmountFactor);
            this.Amount.text = GameUtil.DoubleToFormatedString(dmAmount);
        }

        void updateButton() {
            // Shows the purchases left today: MaxBuyPerDay 3 with 1 already bought shows 2.
            this.TimeLeft.SetText(MaxBuyPerDay - WalletManager.Instance.DarkMatterPurchasesToday);
        }

        void onBuyButton() {
            if(WalletManager.Instance.DarkMatterPurchasesToday < MaxBuyPerDay) {
                if(WalletManager.Instance.Diamonds >= Cost) {
                    ShopHelper.Instance.ShowDarkMatterConfirm(dmAmount, Cost, _result=>{
                        // The spend happens only on a positive answer and only if UseDiamonds
                        // succeeds, so the balance is checked again after the dialog closes.
                        if(_result && WalletManager.Instance.UseDiamonds(Cost)) {
                            WalletManager.Instance.MarkDarkMatterOfferPurchase();
                            WalletManager.Instance.AddDarkMatter(dmAmount, true);

                            PremiumRewardScreen.Config config = ShopHelper.Instance.CreateRewardConfig();
                            config.SetDarkMatter(dmAmount, ()=>{});

                            ShopHelper.Instance.ShowPremiumPurchasedFX(config);

                            WalletManager.Instance.SaveState();
                        }
                    });
                } else {
                    ShopHelper.Instance.ShowNotEnoughCrystalls(Cost - WalletManager.Instance.Diamonds);
                }
            } else {
                ShopHelper.Instance.ShowNoMorePurchases();
            }

            // This runs right after the click, before the dialog is answered; the per-frame Update
            // picks up the new count once the purchase completes.
            updateButton();
        }
	}
}
