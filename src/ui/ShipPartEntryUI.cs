/*
 * One pooled row in the hangar part list. SetConfig fills the name, rarity, icon, the modifier
 * lines and a fragment progress bar from the part config and the player's collected fragments.
 * Clicks are reported as the held config, using the same Reset and onObjectReleased subscription
 * pair as the colour rows.
 */
using System;
using aldetor.config;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class ShipPartEntryUI : MonoBehaviour, IPoolingAware
    {
        /// <summary>
        /// One UI line per tier. SetConfig walks this array, so its length sets how many tiers are
        /// queried.
        /// </summary>
        public ShipPartEntryModifierUI[] Modifiers = new ShipPartEntryModifierUI[5];

        public Image Image;
        public Text Name;
        public Text Rarity;
        public GameObject UnlockText;
        public ProgressBarWithText Progress;

        public TutorialAwareButton Button;

        public GameObject SelectedMarker;
        
        public event Action<ShipPartConfig> Clicked;

        public ShipPartConfig Config
        {
            get
            {
                return config;
            }
        }

        private ShipPartConfig config;

        public void SetConfig(ShipPartConfig _config)
        {
            config = _config;
            
            Name.text = _config.Name.LocalizedText;
            Rarity.text = GlobalConfig.Instance.ShipFragments.GetLocalizedName(config.Rarity);
            Image.sprite = _config.Icon;
            Rarity.color = GlobalConfig.Instance.ShipFragments.GetColor(config.Rarity);
            
            int fragmentCount = ShipManager.Instance.GetCollectedFragments(config.Id);

            // Stays -1 when no tier is unlocked.
            int highestUnlockedIndex = -1;
            
            for (int n = 0; n < Modifiers.Length; n++)
            {
                bool unlocked = config.Modifier.IsTierUnlocked(fragmentCount, n);

                if (unlocked && highestUnlockedIndex < n)
                {
                    highestUnlockedIndex = n;
                }

                Modifiers[n].SetUnlocked(unlocked);

                // The first two tiers always show their description, with the unlocked flag passed
                // along. Later locked tiers show as "???".
                if (unlocked || n < 2)
                {
                    ShipPartModifier modifier = _config.Modifier.GetModifier(n);
                    string text = ShipPartManager.Instance.GetModifierDescription(modifier, unlocked);

                    Modifiers[n].SetText(text);
                }
                else
                {
                    Modifiers[n].SetText("???");
                }
            }

            // The unlock hint appears only while no tier is unlocked.
            UnlockText.SetActive(highestUnlockedIndex < 0);
            
            // Caps the index at the last real tier when the array is longer than TierCount.
            highestUnlockedIndex = Mathf.Clamp(highestUnlockedIndex, -1, config.Modifier.TierCount - 1);

            Debug.Log("highest unlock is: "+highestUnlockedIndex+" Tiers: "+config.Modifier.TierCount);
                
            // At the last tier the bar shows as maxed instead of counting.
            if (highestUnlockedIndex >= config.Modifier.TierCount - 1)
            {
                Progress.SetMaxed();
            }
            else
            {
                int prevRequired = config.Modifier.GetFragmentsForTier(highestUnlockedIndex);
                int nextRequired = config.Modifier.GetFragmentsForTier(highestUnlockedIndex + 1);
                
                // Progress counts from the current tier's requirement to the next one. With 10 and
                // 30 fragments required and 15 collected, this passes 5 of 20.
                Progress.SetValues(fragmentCount - prevRequired, nextRequired - prevRequired);
            }
        }

        public void SetSelected(bool _val)
        {
            SelectedMarker.SetActive(_val);
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            Button.Clicked -= onButtonClicked;
        }

        public void Reset()
        {
            Button.Clicked += onButtonClicked;
        }

        private void onButtonClicked(TutorialAwareButton _tutorialAwareButton)
        {
            if (Clicked != null)
            {
                Clicked(config);
            }
        }
    }
}
