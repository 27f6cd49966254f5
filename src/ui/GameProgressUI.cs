/*
 * Keeps the in-game progress HUD in step with GameProgressManager. It shows the current sector
 * number, a fill bar for enemies killed in the sector, a skull when the sector has a boss, and
 * buttons to start or leave a boss fight. Start and onSectorChanged set the label, skull and bar,
 * while progress events redraw only the bar. Update recomputes which groups and buttons are
 * visible every frame, so its result overrides any SetActive done in Start or in the click
 * handlers. Boss button clicks are passed on through the two public events.
 */
using System;
using aldetor.util;
using aldetor.balancing;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class GameProgressUI : MonoBehaviour
    {
        [Header("UI")]
        public RectTransform ProgressGroup;
        public RectTransform SectoreLabelGroup;
        public LocalizableText SectorLabel;
        
        public Vector2 FillSize;
        public RectTransform ProgressBarFill;
        public Image Skull;
        
        public Button FightBossButton;
        public Button ExitBossButton;

        /// <summary>
        /// Raised after the fight-boss button hides itself. Nothing happens when no listener is
        /// attached.
        /// </summary>
        public event Action BossButtonClicked;
        public event Action EscapeButtonClicked;
    
        private void Awake()
        {
            
        }

        private void Start()
        {
            GameProgressManager progress = GameProgressManager.Instance;

            // Hidden here, but Update decides its visibility from the next frame on.
            FightBossButton.gameObject.SetActive(false);

            ProgressGroup.gameObject.SetActive(true);
            
            int sector = progress.CurrentSector;

            SectorLabel.SetText(sector);

            updateBar();
            
            Skull.gameObject.SetActive(SectorBalancing.Instance.HasBoss(sector));

            progress.SectorProgressChanged += onSectorProgressChanged;
            progress.SectorChanged += onSectorChanged;
            
            FightBossButton.onClick.AddListener(onFightBossButton);
            ExitBossButton.onClick.AddListener(onExitBossButton);
        }

        private void OnDestroy()
        {
            GameProgressManager progress = GameProgressManager.Instance;
            
            // Removes the manager subscriptions made in Start so the manager no longer calls into
            // a destroyed HUD.
            progress.SectorProgressChanged -= onSectorProgressChanged;
            progress.SectorChanged -= onSectorChanged;
        }

        private void onExitBossButton()
        {
            // Hiding the button at once blocks a second click before Update runs again.
            ExitBossButton.gameObject.SetActive(false);

            if (EscapeButtonClicked != null)
            {
                EscapeButtonClicked();
            }
        }

        private void onSectorChanged()
        {
            ProgressGroup.gameObject.SetActive(true);
            
            int sector = GameProgressManager.Instance.CurrentSector;
                
            SectorLabel.SetText(sector);
            
            Skull.gameObject.SetActive(SectorBalancing.Instance.HasBoss(sector));
            
            updateBar();
        }

        private void onFightBossButton()
        {
            FightBossButton.gameObject.SetActive(false);

            if (BossButtonClicked != null)
            {
                BossButtonClicked();
            }
        }

        private void onSectorProgressChanged()
        {
            updateBar();
        }

        private void updateBar()
        {
            GameProgressManager progress = GameProgressManager.Instance;
            
            float progressPercentage = progress.KilledEnemiesInSectorPerCent;

            // Width scales with the fraction and height stays fixed. With FillSize (300, 20) and a
            // value of 0.4, the fill becomes 120 by 20.
            ProgressBarFill.sizeDelta = new Vector2(FillSize.x * progressPercentage, FillSize.y);
        }
        
        private void Update()
        {
            GameProgressManager progress = GameProgressManager.Instance;

            // The boss button only appears when all of these hold: the sector is finished and has
            // a boss, no fight is running, and the last boss attempt failed.
            bool showBossbutton = progress.SectorCompleted 
                                  && !progress.IsBossFightInProgress 
                                  && SectorBalancing.Instance.HasBoss(progress.CurrentSector)
                                  && progress.LastBossFailed;

            bool showBossFightProgressbar = showBossbutton || GameProgressManager.Instance.IsBossFightInProgress;

            // The progress bar hides while the boss button is offered or a fight is running.
            ProgressGroup.gameObject.SetActive(!showBossFightProgressbar);
            // showBossbutton already requires that no fight is in progress. So this works out to
            // showing the sector label exactly when no boss fight is running.
            SectoreLabelGroup.gameObject.SetActive(showBossbutton || !showBossFightProgressbar);
            
            // Also needs a living player ship, so the button stays hidden while the player ship is
            // dead or absent.
            FightBossButton.gameObject.SetActive(
                showBossbutton 
                && ShipManager.Instance.PlayerShip != null 
                && ShipManager.Instance.PlayerShip.IsAlive);

            // The leave button stays hidden while a cutscene runs, even during a fight.
            ExitBossButton.gameObject.SetActive(GameProgressManager.Instance.IsBossFightInProgress && !TimeManager.CutsceneActive);
        }

        /// <summary>
        /// Lets other code force a full refresh of label, skull and bar, the same as a sector
        /// change.
        /// </summary>
        public void UpdateUI()
        {
            onSectorChanged();
        }
    }
}
