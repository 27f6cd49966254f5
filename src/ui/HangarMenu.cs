/*
 * Runs the hangar screen, where the player previews ship parts and colour styles before saving
 * them. Start copies the ship's saved parts and colour onto the preview HangarShip, then fills the
 * list for the tab already selected in TypeSelection, then listens for tab changes and the two
 * buttons. Each tab change releases the old pooled entries and fetches one entry per part of that
 * type, or per colour style, marking the one the preview uses. Clicking an entry changes only the
 * preview. Accept writes the preview back to ShipManager and requests a save, while Cancel writes
 * nothing; both fade to black before switching to the level.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using aldetor.util;
using aldetor.savegame;
using aldetor.microfire;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class HangarMenu : MonoBehaviour
    {
        public ShipPartTypeSelectionUI TypeSelection;
        public Prefetchable ShipPartEntry;
        public Prefetchable ShipColorEntry;
        public RectTransform Content;
        public TutorialAwareButton CancelButton;
        public TutorialAwareButton AcceptButton;
        public HangarShip Ship;

        /// <summary>
        /// Pooled entry objects currently shown under Content. This menu stays subscribed to each
        /// one's Clicked event until clearAllEntires releases it.
        /// </summary>
        private List<GameObject> currentEntries = new List<GameObject>();

        private void Start()
        {
            foreach (ShipPartType shipPartType in Enum.GetValues(typeof(ShipPartType)))
            {
                // A part type with no matching config is skipped, so the preview keeps whatever it
                // had for that slot.
                string shipPartConfigId = ShipManager.Instance.GetAssignedShipPart(shipPartType);
                ShipPartConfig shipPartConfig = ShipPartManager.Instance.GetById(shipPartConfigId);

                if (shipPartConfig != null)
                {
                    Ship.AssignPart(shipPartConfig);
                }
            }

            ShipColorStyle style = ShipManager.Instance.GetAssignedColorStyle();
            ShipColorStyleConfig colorStyleConfig = ShipPartManager.Instance.GetByStyle(style);

            Ship.AssignColor(colorStyleConfig);

            // Called directly because TypeSelection picks its default tab in its own Awake, before
            // this subscription exists.
            onSelectionChanged(TypeSelection.SelectedType);
            
            TypeSelection.SelectionChanged += onSelectionChanged;
            
            AcceptButton.Clicked += onAcceptButton;
            CancelButton.Clicked += onCancelButton;

            // Fades in from black. Both exits fade out again before switching state.
            CanvasFader.Instance.FadeToTransparent(0.5f);
        }

        private void OnDestroy()
        {
            TypeSelection.SelectionChanged -= onSelectionChanged;
            
            AcceptButton.Clicked -= onAcceptButton;
            CancelButton.Clicked -= onCancelButton;
        }

        private void onCancelButton(TutorialAwareButton _tutorialAwareButton)
        {
            // The state switch waits for the fade callback, so it happens once the screen is
            // black. Nothing is written, so preview changes are dropped.
            CanvasFader.Instance.FadeToBlack(0.5f, () =>
            {
                Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Level);
            });
        }

        private void onAcceptButton(TutorialAwareButton _tutorialAwareButton)
        {
            // Slots for which the preview has no part keep their saved value.
            foreach (ShipPartType shipPartType in Enum.GetValues(typeof(ShipPartType)))
            {
                ShipPartConfig shipPart = Ship.GetAssignedPart(shipPartType);

                if (shipPart != null)
                {
                    ShipManager.Instance.AssignShipPart(shipPart);
                }
            }
            
            ShipManager.Instance.AssignColorStyle(Ship.AssignedColor.Style);

            // A local save and a remote push are both requested before the screen changes.
            SaveGameManager.Instance.NotifyPrioritySave();
            MicroFireSavegameService.Instance.NotifyPriotiyPush();
            
            CanvasFader.Instance.FadeToBlack(0.5f, () =>
            {
                Lifecycle.Instance.switchState(Lifecycle.LifecycleState.Level);
            });
        }

        /// <summary>
        /// Maps a tab to its part type. Any tab without a match, including Color, falls back to
        /// Cockpit.
        /// </summary>
        private ShipPartType matchSelectionType(ShipPartTypeSelectionUI.HangarMenuType _type)
        {
            if (_type == ShipPartTypeSelectionUI.HangarMenuType.Cockpit)
            {
                return ShipPartType.Cockpit;
            }
            else if (_type == ShipPartTypeSelectionUI.HangarMenuType.Jet)
            {
                return ShipPartType.Jet;
            }
            else if (_type == ShipPartTypeSelectionUI.HangarMenuType.Wing)
            {
                return ShipPartType.Wing;
            }
            else if (_type == ShipPartTypeSelectionUI.HangarMenuType.Trail)
            {
                return ShipPartType.Trail;
            }
            else if (_type == ShipPartTypeSelectionUI.HangarMenuType.MG)
            {
                return ShipPartType.MG;
            }
            else if (_type == ShipPartTypeSelectionUI.HangarMenuType.Missile)
            {
                return ShipPartType.Missile;
            }

            return ShipPartType.Cockpit;
        }

        /// <summary>
        /// Unhooks part and colour entries before they go back to the pool so a reused entry never
        /// calls this menu again.
        /// </summary>
        private void clearAllEntires()
        {
            for (int i = 0; i < currentEntries.Count; i++)
            {
                ShipPartEntryUI shipPartEntryUI = currentEntries[i].GetComponent<ShipPartEntryUI>();

                if (shipPartEntryUI != null)
                {
                    shipPartEntryUI.Clicked -= onShipPartEntryClicked;
                }

                ShipColorEntryUI shipColorEntryUI = currentEntries[i].GetComponent<ShipColorEntryUI>();

                if (shipColorEntryUI != null)
                {
                    shipColorEntryUI.Clicked -= onShipColorEntryClicked;
                }

                PooledObjectManager.Instance.ReleaseObject(currentEntries[i]);
            }
            
            currentEntries.Clear();
        }

        private void onSelectionChanged(ShipPartTypeSelectionUI.HangarMenuType _hangarMenuType)
        {
            Debug.Log("selected: "+_hangarMenuType);
            
            // Old entries go back to the pool and lose this menu's handler before new ones are
            // fetched, so no entry ends up subscribed twice.
            clearAllEntires();

            if (_hangarMenuType == ShipPartTypeSelectionUI.HangarMenuType.Color)
            {
                List<ShipColorStyleConfig> colors = ShipPartManager.Instance.GetColors();

                for (int i = 0; i < colors.Count; i++)
                {
                    GameObject obj = PooledObjectManager.Instance.GetObject(ShipColorEntry);
                    // Detaching first and then attaching to Content with worldPositionStays false
                    // adds the entry as a fresh child with local transform values, after the
                    // entries added before it.
                    obj.transform.SetParent(null, false);
                    obj.transform.SetParent(Content, false);
                    ShipColorEntryUI colorEntry = obj.GetComponent<ShipColorEntryUI>();
                    colorEntry.SetConfig(colors[i]);
                    colorEntry.Clicked += onShipColorEntryClicked;
                
                    currentEntries.Add(obj);
                }
                
                // Selection is marked in a second pass once every entry exists. An entry is marked
                // when its style equals the preview's colour style.
                for (int i = 0; i < currentEntries.Count; i++)
                {
                    ShipColorEntryUI shipColorEntry = currentEntries[i].GetComponent<ShipColorEntryUI>();
                
                    if (shipColorEntry != null)
                    {
                        shipColorEntry.SetSelected(shipColorEntry.Config.Style == Ship.AssignedColor.Style);
                    }
                }
            }
            else
            {
                // Every tab other than Color lands here and is mapped through matchSelectionType.
                ShipPartType selectedShipPartType = matchSelectionType(_hangarMenuType);
                List<ShipPartConfig> parts = ShipPartManager.Instance.GetByType(selectedShipPartType);

                for (int i = 0; i < parts.Count; i++)
                {
                    GameObject obj = PooledObjectManager.Instance.GetObject(ShipPartEntry);
                    obj.transform.SetParent(null, false);
                    obj.transform.SetParent(Content, false);
                    ShipPartEntryUI partEntry = obj.GetComponent<ShipPartEntryUI>();
                    partEntry.SetConfig(parts[i]);
                    partEntry.Clicked += onShipPartEntryClicked;
                
                    currentEntries.Add(obj);
                }

                for (int i = 0; i < currentEntries.Count; i++)
                {
                    ShipPartEntryUI shipPartEntryUI = currentEntries[i].GetComponent<ShipPartEntryUI>();
                
                    if (shipPartEntryUI != null)
                    {
                        // Compares by Id against the preview's current part for this type, so the
                        // entry the preview wears is the one marked.
                        shipPartEntryUI.SetSelected(shipPartEntryUI.Config.Id == Ship.GetAssignedPart(selectedShipPartType).Id);
                    }
                }
            }
        }

        private void onShipColorEntryClicked(ShipColorStyleConfig _shipColorStyleConfig)
        {
            // Only the preview changes here; ShipManager is written on Accept.
            Ship.AssignColor(_shipColorStyleConfig);
            
            // Re-marks every visible entry so only entries with the clicked style stay selected.
            for (int i = 0; i < currentEntries.Count; i++)
            {
                ShipColorEntryUI shipColorEntry = currentEntries[i].GetComponent<ShipColorEntryUI>();
                
                if (shipColorEntry != null)
                {
                    shipColorEntry.SetSelected(shipColorEntry.Config.Style == _shipColorStyleConfig.Style);
                }
            }
        }
        
        private void onShipPartEntryClicked(ShipPartConfig _shipPartConfig)
        {
            // Same pattern as colour clicks, with entries matched by part Id instead of style.
            Ship.AssignPart(_shipPartConfig);
            
            for (int i = 0; i < currentEntries.Count; i++)
            {
                ShipPartEntryUI shipPartEntryUI = currentEntries[i].GetComponent<ShipPartEntryUI>();
                
                if (shipPartEntryUI != null)
                {
                    shipPartEntryUI.SetSelected(shipPartEntryUI.Config.Id == _shipPartConfig.Id);
                }
            }
        }
    }
}
