/*
 * Tab bar for the hangar. It holds the selected HangarMenuType, disables the button of the active
 * tab so it cannot be picked again, and raises SelectionChanged on each selection. Start wires
 * only the cockpit, jet, wing and colour buttons, so those four are the tabs a player can reach.
 */
using System;
using aldetor.util;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class ShipPartTypeSelectionUI : MonoBehaviour
    {
        /// <summary>
        /// Color is the only value without a ship part type. HangarMenu builds a colour list for it
        /// and a part list for the rest.
        /// </summary>
        public enum HangarMenuType
        {
            Cockpit, Jet, Wing, Trail, MG, Missile, Color
        }

        [Header("Buttons")]
        public TutorialAwareButton CockpitButton;
        public TutorialAwareButton JetButton;
        public TutorialAwareButton WingButton;
        public TutorialAwareButton ColorButton;

        private HangarMenuType selectedType;

        public HangarMenuType SelectedType
        {
            get
            {
                return selectedType;
            }
        }

        public event Action<HangarMenuType> SelectionChanged;

        void Awake()
        {
            // Runs in Awake so SelectedType is valid before other components' Start. Listeners
            // added later do not see this first selection and must read SelectedType.
            select(HangarMenuType.Cockpit);
        }

        private void Start()
        {
            CockpitButton.Clicked += onCockpitButton;
            JetButton.Clicked += onJetButton;
            WingButton.Clicked += onWingButton;
            ColorButton.Clicked += onColorButton;
        }

        private void OnDestroy()
        {
            CockpitButton.Clicked -= onCockpitButton;
            JetButton.Clicked -= onJetButton;
            WingButton.Clicked -= onWingButton;
            ColorButton.Clicked -= onColorButton;
        }

        private void select(HangarMenuType _type)
        {
            selectedType = _type;
            
            // Only the button of the chosen tab is disabled. Choosing Trail, MG or Missile leaves
            // all four enabled.
            CockpitButton.Button.interactable = _type != HangarMenuType.Cockpit;
            JetButton.Button.interactable = _type != HangarMenuType.Jet;
            WingButton.Button.interactable = _type != HangarMenuType.Wing;
            ColorButton.Button.interactable = _type != HangarMenuType.Color;

            // Raised without comparing against the previous selection.
            if (SelectionChanged != null)
            {
                SelectionChanged(_type);
            }
        }

        private void onTrailButton(TutorialAwareButton _tutorialAwareButton)
        {
            select(HangarMenuType.Trail);
        }
        
        private void onColorButton(TutorialAwareButton _tutorialAwareButton)
        {
            select(HangarMenuType.Color);
        }

        private void onMissileButton(TutorialAwareButton _tutorialAwareButton)
        {
            select(HangarMenuType.Missile);
        }

        private void onMGButton(TutorialAwareButton _tutorialAwareButton)
        {
            select(HangarMenuType.MG);
        }

        private void onWingButton(TutorialAwareButton _tutorialAwareButton)
        {
            select(HangarMenuType.Wing);
        }

        private void onJetButton(TutorialAwareButton _tutorialAwareButton)
        {
            select(HangarMenuType.Jet);
        }

        private void onCockpitButton(TutorialAwareButton _tutorialAwareButton)
        {
            select(HangarMenuType.Cockpit);
        }
    }
}
