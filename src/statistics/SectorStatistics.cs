/*
 * Keeps play statistics for the current sector, for a boss fight and for the whole dimension in a
 * lazily created singleton, and sends them to TrackingManager as events. The constructor loads the
 * sector and dimension values from the save game, then registers saveState for suspend and update
 * for time ticks. While a boss fight is marked, the click, tap, storm and ability counters go to
 * the boss fields instead of the sector fields. The Mark methods bracket sectors, boss fights and
 * ascensions, and each of them except CancelBoss writes a save snapshot. Only sector and dimension
 * values go into that snapshot; boss values live in memory only.
 */
using System;
using System.Collections.Generic;

using aldetor.savegame;
using aldetor.tracking;

namespace aldetor.statistics
{
    /// <summary>
    /// This class tracks stats for the current sector. Data gets reset at the end of the sector.
    /// </summary>
    public class SectorStatistics : ISaveGameDataManager
    {
        #region Singleton implementation

        /// <summary>
        /// Created the first time Instance is read; nothing else assigns it.
        /// </summary>
        private static SectorStatistics instance = null;

        // set to private so noone else can instantiate this class
        private SectorStatistics ()
        {
            // The state is loaded before the callbacks are registered, so the first tick or
            // suspend save works on restored values rather than defaults.
            restoreState ();
            SaveGameManager.Instance.AddSuspendCallback (saveState);
            TimeManager.Instance.AddDeltaTimeCallback (update);
        }

        /// <summary>
        /// Gets an instance of the SectorStatistics.
        /// </summary>
        public static SectorStatistics Instance
        {
            get
            {
                // The first access runs the constructor, which in turn touches
                // SaveGameManager.Instance and TimeManager.Instance.
                if (instance == null)
                {
                    instance = new SectorStatistics ();
                }
                return instance;
            }
        }

        #endregion

        /// <summary>
        /// Boss values are captured by MarkBossStart and read by MarkBossEnd; getSaveGame does not
        /// include them.
        /// </summary>
        private DateTime bossStart;
        private int bossSector;
        private int bossDimension;
        private Dictionary<string, int> bossAbilityUsage = new Dictionary<string, int> ();

        /// <summary>
        /// While true, the Count methods add to the boss counters instead of the sector counters,
        /// and update adds time to bossGameTime.
        /// </summary>
        private bool countBossGameTime;
        private float bossGameTime;
        private int bossClicks;
        private int bossAutoTaps;
        private int bossMissileStorms;
        private int bossRepairs;

        /// <summary>
        /// Sum of the delta times received by update since the last MarkSectorStart or restore.
        /// </summary>
        private float sectorTime;
        private int sector;
        private int dimension;
        private DateTime sectorStart;
        private int sectorClicks;
        private int sectorAutoTaps;
        private int sectorMissileStorms;
        private Dictionary<string, int> sectorAbilityUsage = new Dictionary<string, int> ();

        /// <summary>
        /// Game time of completed sectors in this dimension; MarkSectorEnd adds to it and
        /// MarkAscension resets it.
        /// </summary>
        private double dimensionTime;
        private DateTime dimensionStart;

        /// <summary>
        /// Builds the snapshot from the sector and dimension fields only; restoreState reads back
        /// the same set of fields.
        /// </summary>
        private SaveGameDataV3 getSaveGame ()
        {
            return new SaveData_v04
            {
                Sector = sector,
                Dimension = dimension,
                SectorTime = sectorTime,
                SectorStart = sectorStart,
                SectorClicks = sectorClicks,
                SectorAutoTaps = sectorAutoTaps,
                SectorMissileStorms = sectorMissileStorms,
                SectorAbilityUsage = sectorAbilityUsage,

                DimensionTime = dimensionTime,
                DimensionStart = dimensionStart,
            };
        }

        private void saveState ()
        {
            var saveGame = getSaveGame ();
            // Stores the snapshot under this manager, together with the current playtime from
            // GameContext.
            SaveGameManager.Instance.StoreSaveGame (this, saveGame, GameContext.Instance.Playtime);
        }

        /// <summary>
        /// Returning true allows the save manager to call RefreshData, which reloads every field
        /// from the stored state.
        /// </summary>
        public bool supportsRefresh ()
        {
            return true;
        }

        public void RefreshData ()
        {
            restoreState ();
        }

        public void SaveData ()
        {
            saveState ();
        }

        /// <summary>
        /// Turns whatever object the save manager holds for this manager into SaveData_v04.
        /// </summary>
        public static SaveData_v04 ConvertSaveGame (object _obj)
        {
            return SaveData_v04.Convert (_obj);
        }

        private void restoreState ()
        {
            var saveGame = SaveGameManager.Instance.GetState (this);

            var data = ConvertSaveGame (saveGame);
            sector = data.Sector;
            dimension = data.Dimension;
            sectorTime = data.SectorTime;
            sectorStart = data.SectorStart;
            sectorClicks = data.SectorClicks;
            sectorAutoTaps = data.SectorAutoTaps;
            sectorMissileStorms = data.SectorMissileStorms;
            // The loaded dictionary replaces the field, so later ability counts go into the
            // restored instance.
            sectorAbilityUsage = data.SectorAbilityUsage;

            dimensionTime = data.DimensionTime;
            dimensionStart = data.DimensionStart;
        }

        /// <summary>
        /// Sector time keeps growing during a boss fight, so a tick of 0.5 during a fight adds 0.5
        /// to both bossGameTime and sectorTime.
        /// </summary>
        private void update (float _dt)
        {
            if (countBossGameTime)
            {
                bossGameTime += _dt;
            }
            sectorTime += _dt;
        }

        /// <summary>
        /// Counts a click.
        /// </summary>
        public void CountClick ()
        {
            // Counting is exclusive: a click during a boss fight raises bossClicks only, so the
            // sector total leaves out clicks made in boss fights.
            if (countBossGameTime)
            {
                ++bossClicks;
            }
            else
            {
                ++sectorClicks;
            }
        }

        public void CountAbilityUsage (string _name)
        {
            if (countBossGameTime)
            {
                // An unseen ability name is inserted with 0 and then incremented, so its first use
                // is recorded as 1.
                if (!bossAbilityUsage.ContainsKey (_name))
                {
                    bossAbilityUsage.Add (_name, 0);
                }
                ++bossAbilityUsage[_name];
            }
            else
            {
                if (!sectorAbilityUsage.ContainsKey (_name))
                {
                    sectorAbilityUsage.Add (_name, 0);
                }
                ++sectorAbilityUsage[_name];
            }
        }

        /// <summary>
        /// Counts an auto-tap.
        /// </summary>
        public void CountAutoTap ()
        {
            if (countBossGameTime)
            {
                ++bossAutoTaps;
            }
            else
            {
                ++sectorAutoTaps;
            }
        }

        /// <summary>
        /// Counts a missile storm.
        /// </summary>
        public void CountMissileStorm ()
        {
            if (countBossGameTime)
            {
                ++bossMissileStorms;
            }
            else
            {
                ++sectorMissileStorms;
            }
        }

        /// <summary>
        /// Counts a repair.
        /// </summary>
        public void CountRepair ()
        {
            // There is no sector repair counter, so a repair outside a boss fight is not counted.
            if (countBossGameTime)
            {
                ++bossRepairs;
            }
        }

        /// <summary>
        /// Mark the start of a boss fight.
        /// </summary>
        public void MarkBossStart ()
        {
            // The dimension is taken from the Ascensions count at the moment the fight starts.
            bossSector = GameProgressManager.Instance.CurrentSector;
            bossDimension = GameProgressManager.Instance.Ascensions;
            bossStart = DateTime.UtcNow;
            bossGameTime = 0f;
            bossClicks = 0;
            bossAutoTaps = 0;
            bossMissileStorms = 0;
            bossRepairs = 0;
            bossAbilityUsage.Clear ();

            // The flag is set only after all boss counters have been reset, so no count leaks in
            // from the previous fight.
            countBossGameTime = true;
            saveState ();
        }

        /// <summary>
        /// Don't track this boss fight.
        /// </summary>
        public void CancelBoss ()
        {
            // This only stops routing; boss counters keep their values until the next
            // MarkBossStart, and a later MarkBossEnd sends no event.
            countBossGameTime = false;
        }

        /// <summary>
        /// Mark the start of a sector.
        /// </summary>
        public void MarkSectorStart ()
        {
            sector = GameProgressManager.Instance.CurrentSector;
            dimension = GameProgressManager.Instance.Ascensions;
            sectorStart = DateTime.UtcNow;
            sectorTime = 0f;
            sectorClicks = 0;
            sectorAutoTaps = 0;
            sectorMissileStorms = 0;
            sectorAbilityUsage.Clear ();

            // This saves the zeroed counters and the new start time, so a restore after this point
            // begins the sector fresh.
            saveState ();
        }

        /// <summary>
        /// Mark the end of a boss fight.
        /// </summary>
        public void MarkBossEnd (bool _won)
        {
            // The event is sent only for a fight that is still being tracked, but the save below
            // always runs.
            if (countBossGameTime)
            {
                countBossGameTime = false;

                // gameTime is the sum of tick times, while realTime is the wall-clock seconds
                // since MarkBossStart, which also include time when the game was not ticking.
                var bossFight = new BossFightEvent
                {
                    gameTime = bossGameTime,
                    realTime = (DateTime.UtcNow.Subtract (bossStart)).TotalSeconds,
                    sector = bossSector,
                    dimension = bossDimension,
                    result = _won,
                    shipLevel = ShipManager.Instance.GetLevelTrackingData (),
                    clicks = bossClicks,
                    autoTaps = bossAutoTaps,
                    missileStorms = bossMissileStorms,
                    repairs = bossRepairs,
                    boosts = BoostManager.Instance.GetPermanantBoostTrackingData (),
                };
                // The list is cleared so that it holds exactly one entry for each ability name in
                // the boss dictionary.
                bossFight.abilityUsage.Clear ();
                foreach (var entry in bossAbilityUsage)
                {
                    bossFight.abilityUsage.Add (new AbilityUsageEntry
                    {
                        ability = entry.Key,
                        count = entry.Value,
                    });
                }

                TrackingManager.Instance.TrackEvent ("bossFight", bossFight);
            }

            saveState ();
        }

        public void MarkSectorEnd ()
        {
            // The sector time is added before the event is built; sectorTime itself stays as it is
            // until MarkSectorStart.
            dimensionTime += sectorTime;

            var sectorCompleted = new SectorCompletedEvent
            {
                gameTime = sectorTime,
                realTime = (DateTime.UtcNow.Subtract (sectorStart)).TotalSeconds,
                sector = sector,
                dimension = dimension,
                shipLevel = ShipManager.Instance.GetLevelTrackingData (),
                clicks = sectorClicks,
                autoTaps = sectorAutoTaps,
                missileStorms = sectorMissileStorms,
                boosts = BoostManager.Instance.GetPermanantBoostTrackingData (),
            };
            // The list is cleared so that it holds exactly one entry for each ability name in the
            // sector dictionary.
            sectorCompleted.abilityUsage.Clear ();
            foreach (var entry in sectorAbilityUsage)
            {
                sectorCompleted.abilityUsage.Add (new AbilityUsageEntry
                {
                    ability = entry.Key,
                    count = entry.Value,
                });
            }

            TrackingManager.Instance.TrackEvent ("sectorCompleted", sectorCompleted);

            saveState ();
        }

        public void MarkAscension ()
        {
            // The game time is the total of finished sectors plus the running sector, for example
            // 300 + 40 = 340.
            var ascension = new AscensionEvent
            {
                dimension = GameProgressManager.Instance.Ascensions,
                sector = GameProgressManager.Instance.CurrentSector,
                gameTime = dimensionTime + sectorTime,
                realTime = (DateTime.UtcNow.Subtract (dimensionStart)).TotalSeconds,
                shipLevel = ShipManager.Instance.GetLevelTrackingData (),
                boosts = BoostManager.Instance.GetPermanantBoostTrackingData (),
                collectedDarkMatter = WalletManager.Instance.CollectedDrakMatter,
            };
            TrackingManager.Instance.TrackEvent ("dimensionJump", ascension);

            // This starts the next dimension's totals: the wall clock restarts now and the stored
            // sector becomes 1.
            dimensionTime = 0d;
            dimensionStart = DateTime.UtcNow;
            sector = 1;
            // The dimension is one more than the current Ascensions value, for example 2 gives 3.
            dimension = GameProgressManager.Instance.Ascensions + 1;

            saveState ();
        }
    }
}
