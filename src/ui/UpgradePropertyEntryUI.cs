/*
 * Displays one upgradable ship property and upgrades it on a button press, by one level or by the
 * selected multiplier's Factor. updatePropertyData fills in the icon, name, level, cost, and the
 * boosted current value and increase, all read from the config and ship managers. It runs again
 * when the type or selector is set, when that multiplier changes, and when the manager reports an
 * upgrade of the same type. Update checks every frame whether the player's credits cover the cost.
 * Reset subscribes to the manager event and, if a selector is set, to the multiplier event, and
 * pool release unsubscribes both.
 */
using System;
using aldetor.config;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui {

    /////////////////////////////////////
    // UpgradePropertyEntryUI 
    /////////////////////////////////////

    public class UpgradePropertyEntryUI : MonoBehaviour, IPoolingAware {
        /// <summary>
        /// This is optional. While it is null, every level count in this class is 1.
        /// </summary>
        private UpgradeMultiplierSelection multiplicator;
        public Image Image;
        public Highlight Highlight;
        public Text Name;
        public LocalizableText LevelLabel;
        public Text StrengthLabel;
        public ButtonWithText UpgradeButton;

        public Text PropertyName;
        public Text PropertyValue;
        public Text PropertyIncrease;
        private ShipPropertyType type;

        /////////////////////////////////////
        // start
        /////////////////////////////////////

        void Start() {
            // Added once per component lifetime in Start, and not removed on pool release.
            UpgradeButton.onClick.AddListener(onUpgradeButton);
        }

        /////////////////////////////////////
        // onUpgradeButton 
        /////////////////////////////////////

        private void onUpgradeButton() {
            int numLevels = 1;
            if (multiplicator != null) {
                // A Factor of 10, for example, upgrades ten levels in one press.
                numLevels = multiplicator.Factor;
            }
            ShipManager.Instance.UpgradeShipProperty(type, numLevels);
            Highlight.SetHighlight(true);
        }

        /////////////////////////////////////
        // onObjectReleased
        /////////////////////////////////////

        public void onObjectReleased(GameObject _releasedObject) {
            // Undoes the subscriptions made in Reset, so a pooled entry no longer reacts to
            // upgrades or multiplier changes.
            ShipManager.Instance.ShipPropertyUpgraded -= onPropertyUpgraded;
            if (multiplicator != null) {
                multiplicator.MultiplicatorChanged -= onMultiplicatorChanged;
            }
        }

        /////////////////////////////////////
        // OnDestroy
        /////////////////////////////////////

        void OnDestroy() {
            // Drops the manager event subscription if the object is destroyed instead of released.
            ShipManager.Instance.ShipPropertyUpgraded -= onPropertyUpgraded;
        }

        /////////////////////////////////////
        // reset
        /////////////////////////////////////

        public void Reset() {
            // Pairs with onObjectReleased, which removes the subscriptions added here.
            ShipManager.Instance.ShipPropertyUpgraded += onPropertyUpgraded;
            if (multiplicator != null) {
                multiplicator.MultiplicatorChanged += onMultiplicatorChanged;
            }
        }

        /////////////////////////////////////
        // onPropertyUpgraded
        /////////////////////////////////////

        void onPropertyUpgraded(ShipPropertyType _shipPropertyType) {
            // Only upgrades of this entry's own type trigger a refresh.
            if (_shipPropertyType == type) {
                this.updatePropertyData();
            }
        }

        /////////////////////////////////////
        // Update
        /////////////////////////////////////

        void Update() {
            int numLevels = 1;
            if (multiplicator != null) {
                numLevels = multiplicator.Factor;
            }
            // Checked every frame because this class gets no event when credits change. For
            // example, a cost of 500 against 480 credits keeps the button disabled.
            double cost = ShipManager.Instance.GetShipPropertyUpgradeCost(type, numLevels);
            UpgradeButton.interactable = cost <= WalletManager.Instance.Credits;
        }

        /////////////////////////////////////
        // setUpgradeType
        /////////////////////////////////////

        public void SetUpgradeType(ShipPropertyType _type) {
            this.type = _type;
            this.updatePropertyData();

            var tut = UpgradeButton.GetComponent<TutorialAwareButton>();
            if (tut) {
                // The id is the enum name in upper case between UPGRADE_ and _BUTTON. Buttons
                // without a TutorialAwareButton get no id.
                tut.SetTutorialId("UPGRADE_" + this.type.ToString().ToUpper()+ "_BUTTON");
            }
        }

        /////////////////////////////////////
        // onMultiplicatorChanged
        /////////////////////////////////////

        void onMultiplicatorChanged() {
            this.updatePropertyData();
        }

        /////////////////////////////////////
        // setMultiplicatorSelector
        /////////////////////////////////////

        public void SetMultiplicatorSelector(UpgradeMultiplierSelection _mult) {
            // Detaching from the previous selector first stops the old selector from refreshing
            // this entry.
            if (this.multiplicator != null) {
                multiplicator.MultiplicatorChanged -= onMultiplicatorChanged;
            }
            this.multiplicator = _mult;
            // _mult must be non-null, because it is used here without a check.
            multiplicator.MultiplicatorChanged += onMultiplicatorChanged;
            this.updatePropertyData();
        }

        /////////////////////////////////////
        // updatePropertyData
        /////////////////////////////////////

        private void updatePropertyData() {
            int numLevels = 1;
            if (multiplicator != null) {
                numLevels = multiplicator.Factor;
            }
            // The property config supplies the sprite, names and description. The Highlight's own
            // Image, when present, gets the same sprite.
            PlayerShipPropertyConfig config = PlayerShipConfigManager.Instance.GetPropertyConfigByType(this.type);
            this.Image.sprite = config.Image;
            
            Image image = Highlight.GetComponent<Image>();
            if (image != null) {
                image.sprite = config.Image;
            }
           
            this.Name.text = config.Name.LocalizedText;
            int level = ShipManager.Instance.GetLevel(this.type);
            LevelLabel.SetText(level);

            // Uses the same level count as onUpgradeButton, so the price shown is the cost of what
            // a press would request.
            double cost = ShipManager.Instance.GetShipPropertyUpgradeCost(this.type, numLevels);
            UpgradeButton.SetText(GameUtil.DoubleToFormatedString(cost, false));
            UpgradeButton.interactable = cost <= WalletManager.Instance.Credits;

            PropertyName.text = config.PropertyName;
            StrengthLabel.text = config.Description.LocalizedText;

            if (ShipManager.Instance.IsShipPropertyUnlocked(this.type)) {
                // The value shown is the base value times the boost, so 50 with a boost of 1.2
                // shows 60. The increase for numLevels levels is scaled the same way.
                PropertyValue.text = GameUtil.DoubleToFormatedString(ShipManager.Instance.GetShipPropertyValue(this.type) * ShipManager.Instance.GetShipPropertyBoost(this.type, true), false);
                PropertyIncrease.text = "+ " + GameUtil.DoubleToFormatedString(ShipManager.Instance.GetShipPropertyUpgradeIncrease(this.type, numLevels) * ShipManager.Instance.GetShipPropertyBoost(this.type, true), false);
            } else {
                // A locked property shows a placeholder value and no increase.
                PropertyValue.text = "---";
                PropertyIncrease.text = string.Empty;
            }
        }
    }
}
