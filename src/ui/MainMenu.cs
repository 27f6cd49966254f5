/*
 * Hooks the menu buttons in Start and answers each one by pushing a screen with a config whose
 * close callback pops it again from ScreenController.MenuInstance. A second path shows a
 * Transform-based menu, tracked in activeMenu, and closeActiveMenu tears that down together with
 * any pushed screens. The options and instant boost popups first close whatever is open, then push
 * their screen and fade time to 0 when SettingsManager.PauseGameInMenu is set; their close
 * callbacks fade it back to 1. Each frame, the upgrade badge shows whether any ship property can
 * be upgraded with the current credits.
 */
using System;
using aldetor.config;
using UnityEngine;
using UnityEngine.UI;
using aldetor.util;

namespace aldetor.ui
{
	/// <summary>
	/// Main menu hub that opens the upgrade, ability, objectives, options and instant boost screens, and shows
	/// or hides modal menus behind a click catcher.
	/// </summary>
	public class MainMenu : MonoBehaviour
	{
        #region Interface
		public TutorialAwareButton ClickCatcher;

        [Header("Upgrades")]
        public TutorialAwareButton UpgradeButton;
        public Highlight UpgradeNowHighlight;
        public GameObject UpgradeBadge;
        #endregion

        #region Ability Menu
        [Header("Ability")]
        public TutorialAwareButton AbilityMenuButton;
        #endregion

        #region Objectives
        [Header("Objectives")]
        public TutorialAwareButton ObjectivesButton;
        #endregion

        #region Screens
        [Header("Screens")]
		public IScreen ShopMenu;
		public IScreen OptionsMenu;
        public IScreen InstantBoostPopup;
        public IScreen UpgradeMenu;
        public IScreen AbilityMenu;
        public IScreen ObjectiveMenu;
        #endregion

        /// <summary>
        /// Holds the menu currently shown by showMenu, or null when none is open; closeActiveMenu
        /// hides it and resets this field.
        /// </summary>
        private Transform activeMenu;

		#region Lifecycle
		private void Start()
		{
            ClickCatcher.gameObject.SetActive(false);
            ClickCatcher.Clicked += onClickCatcher;

            UpgradeButton.Clicked += onUpgradeButton;

            AbilityMenuButton.Clicked += onAbilityButton;

            ObjectivesButton.Clicked += onObjectivesButton;

            GameProgressManager.Instance.BossStateChanged += onBossStateChanged;
        }

        private void OnDestroy() {
            // Unsubscribes so that a destroyed menu leaves no handler on GameProgressManager.
            GameProgressManager.Instance.BossStateChanged -= onBossStateChanged;
        }

        public void TriggerUpgradeNowHighlight()
        {
            if (upgradePossible()) {
                UpgradeNowHighlight.SetHighlight(true);
            }
        }

        private void onBossStateChanged()
        {
            // The highlight is raised only when a boss fight has ended in failure and at least one
            // upgrade is affordable; onUpgradeButton clears it.
            if (!GameProgressManager.Instance.IsBossFightInProgress && GameProgressManager.Instance.LastBossFailed)
            {
                if (upgradePossible())
                {
                    UpgradeNowHighlight.SetHighlight(true);
                }
            }
        }


        private void requirePrefetchables(GameObject _obj)
        {
            IPrefetchRequired required = _obj.GetComponent<IPrefetchRequired>();

            if (required != null)
            {
                // Asks the pool to prepare the prefetchables the object declares; objects without
                // IPrefetchRequired need none.
                PooledObjectManager.Instance.Require(required.RequiredPrefetchables);
            }
        }
		#endregion

		public void CloseMenu()
		{
            closeActiveMenu();
		}

        private void onClickCatcher(TutorialAwareButton _button) {
            closeActiveMenu();
        }

        #region Screen Switching
        private void closeActiveMenu()
        {
            // Pushed screens are cleared before the Transform menu is hidden, so this closes both
            // kinds of menu at once.
            ScreenController.MenuInstance.ClearScreens();

			if (activeMenu != null)
			{
				IMenuUI ui = activeMenu.gameObject.GetComponent<IMenuUI>();

				if (ui != null)
				{
                    // Removes the handler added in showMenu, so showing the same UI again does not
                    // leave two handlers on it.
                    ui.Close -= closeActiveMenu;
					ui.Hide();
				}
				
				activeMenu.gameObject.SetActive(false);
				activeMenu = null;
			}
			
            ClickCatcher.gameObject.SetActive(false);
            // Time fades back to normal speed over 0.3 even if showMenu never paused it.
            TimeManager.Instance.FadeTimeFactor(1, 0.3f);
		}
		
		private void showMenu(Transform _obj)
		{
			if (SettingsManager.PauseGameInMenu)
			{
				TimeManager.Instance.FadeTimeFactor(0, 0.3f);
			}

			_obj.gameObject.SetActive(true);

			IMenuUI ui = _obj.gameObject.GetComponent<IMenuUI>();

			if (ui != null)
			{
				ui.Show(null);
                // The UI closes itself by raising Close, which routes to closeActiveMenu.
                ui.Close += closeActiveMenu;
			}
			
			activeMenu = _obj;
		}
        #endregion

        private void onUpgradeButton(TutorialAwareButton _button)
        {
            UpgradeNowHighlight.SetHighlight(false);

            UpgradeMenuScreen.Config config = new UpgradeMenuScreen.Config();

            config.CloseCallback = delegate
            {
                ScreenController.MenuInstance.PopScreen();
            };

            ScreenController.MenuInstance.PushScreen(UpgradeMenu, config);
        }

        private void onAbilityButton(TutorialAwareButton _tutorialAwareButton)
        {
			AbilityMenuScreen.Config config = new AbilityMenuScreen.Config();

            config.CloseCallback = delegate
            {
                ScreenController.MenuInstance.PopScreen();
            };

            ScreenController.MenuInstance.PushScreen(AbilityMenu, config);
        }

        private void onObjectivesButton(TutorialAwareButton _tutorialAwareButton)
        {
            ObjectiveMenuScreen.Config config = new ObjectiveMenuScreen.Config();

            config.CloseCallback = delegate
            {
                ScreenController.MenuInstance.PopScreen();
            };

            ScreenController.MenuInstance.PushScreen(ObjectiveMenu, config);
        }

        #region Popup Menus
		public void ShowOptionsMenu()
		{
            // Closing first leaves at most one popup open and restores time before the new screen
            // decides whether to pause.
            closeActiveMenu();

            OptionsScreen.Config config = new OptionsScreen.Config();

            config.CloseCallback = delegate {
                ScreenController.MenuInstance.PopScreen();
				TimeManager.Instance.FadeTimeFactor(1, 0.3f);
            };

            ScreenController.MenuInstance.PushScreen(OptionsMenu, config);


            // This fade is requested after closeActiveMenu's fade back to 1, so it is the latest
            // fade when pausing is enabled.
            if (SettingsManager.PauseGameInMenu)
            {
                TimeManager.Instance.FadeTimeFactor(0, 0.3f);
            }
		}

        public void ShowInstantBoostPopup(InstantBoostConfig _config, Action<bool> _callback = null)
        {
            closeActiveMenu();

            InstantBoostPopupScreen.Config config = new InstantBoostPopupScreen.Config();

            config.BoostConfig = _config;

            // _double is true when the popup's boost was raised. The optional caller callback
            // receives it after the popup is popped and time is restored.
            config.CloseCallback = delegate(bool _double) {
                ScreenController.MenuInstance.PopScreen();
                TimeManager.Instance.FadeTimeFactor(1, 0.3f);

                if (_callback != null)
                {
                    _callback(_double);
                }
            };

            ScreenController.MenuInstance.PushScreen(InstantBoostPopup, config);

            if (SettingsManager.PauseGameInMenu)
            {
                TimeManager.Instance.FadeTimeFactor(0, 0.3f);
            }
        }
        #endregion

        private bool upgradePossible()
        {
            double credits = WalletManager.Instance.Credits;

            // Checks the cost of one more level of each property in turn and returns on the first
            // affordable one. Example: with 500 credits, Hull at 800 and Missile at 450, the
            // Missile check returns true.
            if (ShipManager.Instance.GetShipPropertyUpgradeCost(ShipPropertyType.Hull, 1) <= credits)
            {
                return true;
            }

            if (ShipManager.Instance.GetShipPropertyUpgradeCost(ShipPropertyType.Missile, 1) <= credits)
            {
                return true;
            }

            if (ShipManager.Instance.GetShipPropertyUpgradeCost(ShipPropertyType.MachineGun, 1) <= credits)
            {
                return true;
            }

            if (ShipManager.Instance.GetShipPropertyUpgradeCost(ShipPropertyType.Abilities, 1) <= credits)
            {
                return true;
            }

            return false;
        }

        private void Update()
        {
            // Runs every frame, so the badge follows credit changes without an event.
            UpgradeBadge.SetActive(upgradePossible());
        }
    }
}
