/*
 * Drives the missile storm button. It shows how many charges the wallet holds and, on click,
 * spends one to start the hyper drive, or opens the booster shop when none are left. While the
 * hyper drive runs, the button becomes a countdown. Awake finds the button and the scene's
 * HyperDriveContext, and Start subscribes to wallet count changes and clicks. Update runs every
 * frame to switch between the countdown look and the idle look, and locks the button when no
 * player ship exists.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace aldetor.ui
{
    [RequireComponent(typeof(TutorialAwareButton))]
    public class HyperDriveButton : MonoBehaviour
    {
        private TutorialAwareButton buttonComp;

        public Transform BuyMoreImage;
        public LocalizableText Count;
        public Text NameLabel;
        public Text CountdownLabel;
        public Image FillImage;
        public MainMenu MainMenu;
        public Highlight Highlight;

        private HyperDriveContext hyperDrive;
        
        private void Awake()
        {
            buttonComp = GetComponent<TutorialAwareButton>();
            
            // Looked up once. If no HyperDriveContext exists at Awake, this stays null.
            hyperDrive = FindObjectOfType<HyperDriveContext>();
        }

        private void Start()
        {
            WalletManager.Instance.MissileStormChanged += onMissileStormCountChanged;
            
            updateState();
            
            buttonComp.Clicked += onMissileStormButton;
        }

        private void OnDestroy()
        {
            WalletManager.Instance.MissileStormChanged -= onMissileStormCountChanged;
            
            buttonComp.Clicked -= onMissileStormButton;
        }

        private void onMissileStormCountChanged()
        {
            updateState();
        }

        private void onMissileStormButton(TutorialAwareButton _tutorialAwareButton)
        {
            // With at least one charge, the charge is spent before the drive starts. With zero
            // charges, the shop opens with a source tag naming this button.
            if (WalletManager.Instance.MissileStorm > 0)
            {
                Highlight.SetHighlight(true);
                
                WalletManager.Instance.UseMissileStorm();
                
                hyperDrive.StartHyperDrive();
            }
            else
            {
                ShopHelper.Instance.OpenShop(ShopHelper.ShopType.Booster, "MissileStormButton");
            }
        }

        private void updateState()
        {
            int missileStormCount = WalletManager.Instance.MissileStorm;

            // Shows either the count or the buy-more image, never both.
            if (missileStormCount > 0)
            {
                Count.SetText(missileStormCount);
                
                BuyMoreImage.gameObject.SetActive(false);
                Count.gameObject.SetActive(true);
            }
            else
            {
                BuyMoreImage.gameObject.SetActive(true);
                Count.gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            if (ShipManager.Instance.PlayerShip != null)
            {
                bool hyperDriveActive = false;
                if (hyperDrive != null)
                {
                    hyperDriveActive = hyperDrive.Active;
                }
                
                // Counts as inactive when no HyperDriveContext was found.
                if (hyperDriveActive)
                {
                    buttonComp.Button.interactable = false;
                    BuyMoreImage.gameObject.SetActive(false);
                    NameLabel.gameObject.SetActive(false);
                    // The fill drains as the drive progresses. For example, Progress 0.25 gives a
                    // fill of 0.75, and SecondsLeft 4.56 shows as "4.6s".
                    FillImage.fillAmount = 1 - hyperDrive.Progress;
                    CountdownLabel.gameObject.SetActive(true);
                    CountdownLabel.text = hyperDrive.SecondsLeft.ToString("0.0") + "s";
                }
                else
                {
                    FillImage.fillAmount = 1;
                    // Repeats updateState's rule every frame, so the buy image comes back after
                    // the countdown ends.
                    BuyMoreImage.gameObject.SetActive(WalletManager.Instance.MissileStorm <= 0);
                    buttonComp.Button.interactable = true;
                    NameLabel.gameObject.SetActive(true);
                    CountdownLabel.gameObject.SetActive(false);
                }
            }
            else
            {
                // Without a player ship only interactability changes; every other element keeps
                // its last state.
                buttonComp.Button.interactable = false;
            }
        }
    }
}
