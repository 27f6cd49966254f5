/*
 * Shows the wallet balance of one chosen currency and animates the label toward the new balance
 * whenever the wallet reports a change. Start reads the balance once, then subscribes to the
 * increase and decrease events of the matching currency, and OnDestroy removes the same pair. Each
 * change replaces credeitsEasing with a new easing that starts from wherever the label currently
 * is and ends at the current balance. Update advances that easing every frame and writes its value
 * into the label. The attached button opens a shop once a tutorial key is present.
 */
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class CreditsUI : MonoBehaviour
    {
        public WalletManager.Currency Currency;
        public Text CreditsLabel;
        public TutorialAwareButton Button;
        public MainMenu MainMenu;
        public ShopHelper.ShopType ShopType;

        /// <summary>
        /// Null until the first wallet change. Update only touches the label while this is set and
        /// not yet finished.
        /// </summary>
        private DoubleEasing credeitsEasing;
        private Animation animationComp;

        /// <summary>
        /// Balance read in Start. It is used only as the starting point of the first easing.
        /// </summary>
        private double oldVal;

        private void Awake()
        {
            // May be null when the object has no Animation component; onValueIncreased checks for
            // that.
            animationComp = GetComponent<Animation>();
        }

        private void Start()
        {
            oldVal = WalletManager.Instance.GetCurrency(Currency);
            
            CreditsLabel.text = GameUtil.DoubleToFormatedString(oldVal);

            // Exactly one of these three blocks matches a given Currency. Any other currency gets
            // no updates after the initial label.
            if (Currency == WalletManager.Currency.Credits)
            {
                WalletManager.Instance.CreditsIncreased += onValueIncreased;
                WalletManager.Instance.CreditsDecreased += onValueDecreased;
            }

            if(Currency == WalletManager.Currency.Diamonds)
            {
                WalletManager.Instance.DiamondsIncreased += onValueIncreased;
                WalletManager.Instance.DiamondsDecreased += onValueDecreased;
            }
            if (Currency == WalletManager.Currency.DarkMatter)
            {
                WalletManager.Instance.DarkMatterIncreased += onValueIncreased;
                WalletManager.Instance.DarkMatterDecreased += onValueDecreased;
            }

            Button.Clicked += onButtonClicked;
        }

        private void OnDestroy()
        {
            // Mirrors the subscriptions made in Start so the wallet singleton no longer calls into
            // this destroyed object.
            if (Currency == WalletManager.Currency.Credits)
            {
                WalletManager.Instance.CreditsIncreased -= onValueIncreased;
                WalletManager.Instance.CreditsDecreased -= onValueDecreased;
            }

            if (Currency == WalletManager.Currency.Diamonds)
            {
                WalletManager.Instance.DiamondsIncreased -= onValueIncreased;
                WalletManager.Instance.DiamondsDecreased -= onValueDecreased;
            }
            if (Currency == WalletManager.Currency.DarkMatter)
            {
                WalletManager.Instance.DarkMatterIncreased -= onValueIncreased;
                WalletManager.Instance.DarkMatterDecreased -= onValueDecreased;
            }
        }

        private void onButtonClicked(TutorialAwareButton _button)
        {
            // Clicks before the tutorial key exists do nothing. The shop source tag is "HUD_" plus
            // the enum name, for example "HUD_Diamonds".
            if (TutorialManager.Instance.ExistsTutorialKey("ENABLED_CRYSTAL_UI"))
                ShopHelper.Instance.OpenShop(ShopType, "HUD_" + Currency);
        }

        private void onValueDecreased()
        {
            double currentVal = oldVal;

            // Starting from the running easing's current value keeps the label from jumping when a
            // change arrives mid-animation.
            if (credeitsEasing != null)
            {
                currentVal = credeitsEasing.Current;
            }

            // The third argument is 0.1 here against 1 in onValueIncreased.
            credeitsEasing = new DoubleEasing(currentVal, WalletManager.Instance.GetCurrency(Currency), 0.1f, SplineEasing.Linear);
        }

        private void onValueIncreased(double _amount)
        {
            double currentVal = oldVal;

            if (credeitsEasing != null)
            {
                currentVal = credeitsEasing.Current;
            }

            credeitsEasing = new DoubleEasing(currentVal, WalletManager.Instance.GetCurrency(Currency), 1, SplineEasing.Linear);

            // Only gains play the animation.
            if (animationComp != null)
            {
                animationComp.Play();
            }
        }
        
        void Update()
        {
            // Once EndReached is true, the label keeps the last written value until the next
            // change starts a new easing.
            if (credeitsEasing != null && !credeitsEasing.EndReached)
            {
                credeitsEasing.Increase(Time.deltaTime);

                CreditsLabel.text = GameUtil.DoubleToFormatedString(credeitsEasing.Current);
            }
        }
    }
}
