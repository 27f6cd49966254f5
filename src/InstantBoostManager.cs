/*
 * Spawns tappable reward chests on a growing timer, picks each chest's reward by weighted chance
 * among boosts still under their usage limits, and applies the reward once the popup reports its
 * choice. Update counts activationTimer down only while no command group runs and no cutscene or
 * boss fight is on, then starts a silver or gold chest group for the chosen config. CheckTap turns
 * a raycast hit into the reward popup. Currency rewards are paid at once, while timed boosts run
 * on boostTimer in Update and are undone through boostEndedAction. Usage times, the activated flag
 * and the next wait are kept in the versioned save classes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.statemachine;
using aldetor.util;
using aldetor.savegame;
using aldetor.config;
using aldetor.ui;
using aldetor.tracking;

namespace aldetor
{
    /// <summary>
    /// This manager handles "instant boost" chests that trigger extra gameplay and can give diamonds or accelerate a boost for a short time.
    /// </summary>
    public class InstantBoostManager : MonoBehaviour, ISaveGameDataManager
    {
        /// <summary>
        /// First save layout; its Convert passes null as the older converter, so it ends the
        /// conversion chain.
        /// </summary>
        [Serializable]
        public class SaveData_v01 : ISaveGameData
        {
            public bool Activated;
            /// <summary>
            /// Boost id mapped to the UTC times it was used, appended by storeUsedBoost and so kept
            /// oldest first.
            /// </summary>
            public Dictionary<string, List<DateTime>> UsedBoosts = new Dictionary<string, List<DateTime>>();
            public float NextActivation;
            
            public override int Version { get { return 1; } }
            
            public static SaveData_v01 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
            }
        }
        /// <summary>
        /// Same fields as v01 under version 2; Convert passes SaveData_v01.Convert so data in the
        /// older layout can be routed through it.
        /// </summary>
        [Serializable]
        public class SaveData_v02 : ISaveGameDataV2
        {
            public bool Activated;
            public Dictionary<string, List<DateTime>> UsedBoosts = new Dictionary<string, List<DateTime>>();
            public float NextActivation;
            
            public override int Version { get { return 2; } }
            
            public static SaveData_v02 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);
            }
        }
        /// <summary>
        /// Current layout, written by getSaveGame; its Convert chains to SaveData_v02.Convert,
        /// which in turn chains to v01.
        /// </summary>
        [Serializable]
        public class SaveData_v03 : SaveGameDataV3
        {
            public bool Activated;
            public Dictionary<string, List<DateTime>> UsedBoosts = new Dictionary<string, List<DateTime>>();
            public float NextActivation;
            
            public override int Version { get { return 3; } }
            
            public static SaveData_v03 Convert(object _obj)
            {
                return SaveGameUtil.ConvertSaveGame<SaveData_v03>(_obj, SaveData_v02.Convert);
            }
        }
        /// <summary>
        /// Public entry to the conversion chain, yielding the version 3 type.
        /// </summary>
        public static SaveData_v03 ConvertSaveGame(object _obj)
        {
            return SaveData_v03.Convert(_obj);
        }

        private SaveGameDataV3 getSaveGame()
        {
            // The usage dictionary is handed over by reference, not copied, so the snapshot and
            // the live usage table are the same object.
            return new SaveData_v03()
            {
                Activated = activated,
                UsedBoosts = usedBoosts,
                NextActivation = nextActivationTime
            };
        }
        private void saveState()
        {
            SaveGameDataV3 data = getSaveGame();
            // Stored together with the current playtime from GameContext.
            SaveGameManager.Instance.StoreSaveGame(this, data, GameContext.Instance.Playtime);
        }
        private void restoreState()
        {
            // The as cast yields null for a state that is not a SaveGameDataV3, and that result
            // goes to the converter unchanged.
            SaveGameDataV3 state = SaveGameManager.Instance.GetState(this) as SaveGameDataV3;
            SaveData_v03 data = SaveData_v03.Convert(state);
            activated = data.Activated;
            // The restored dictionary replaces the field outright, so later pruning and appends
            // work on the loaded object.
            usedBoosts = data.UsedBoosts;
            // A save without it (0) keeps the initial wait.
            if (data.NextActivation > 0)
            {
                nextActivationTime = data.NextActivation;
            }
        }

        /// <summary>
        /// Reports no refresh support, which matches the empty RefreshData below.
        /// </summary>
        public bool supportsRefresh()
        {
            return false;
        }

        public void RefreshData()
        {
        }

        public void SaveData()
        {
            saveState();
        }

        private static InstantBoostManager instance;

        public static InstantBoostManager Instance
        {
            get
            {
                // Lazily creates a host object when none exists; AddComponent runs Awake right
                // away, which sets instance, loads configs and restores the save before this
                // getter returns.
                if (instance == null)
                {
                    GameObject obj = new GameObject("ChestManager");
                    instance = obj.AddComponent<InstantBoostManager>();
                }
                return instance;
            }
        }

        void Awake()
        {
            // A second manager destroys its own object and returns before touching any state, so
            // only the first keeps the subscription and the loaded data.
            if (instance != null && instance.GetInstanceID() != GetInstanceID())
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            // Every InstantBoostConfig asset under a Resources folder named Config becomes a
            // candidate for chooseBoost.
            boostConfigs = Resources.LoadAll<InstantBoostConfig>("Config");
            // Restoring here, before the first Update, puts the saved usage history and next wait
            // in place before any boost is chosen.
            restoreState();
            // The handler's completion event is what sets chestActive back to false.
            groupHandler.GroupCompleted += onCommandGroupCompleted;
        }
        void OnDestroy()
        {
            // Only the registered instance clears the static, so destroying a rejected duplicate
            // leaves the live one reachable.
            if (instance != null && instance.GetInstanceID() == GetInstanceID())
            {
                instance = null;
            }
        }

        private InstantBoostConfig[] boostConfigs;

        private bool activated;

        /// <summary>
        /// While true, Update does nothing at all, so both the chest countdown and a running
        /// boost's timer freeze, and CheckTap ignores taps.
        /// </summary>
        private bool pause;

        public void SetPause(bool _val)
        {
            pause = _val;
        }

        public bool Activated { get { return activated; } }

        /// <summary>
        /// Drops any preset or chosen config, starts a fresh wait and ends the running chest group
        /// with a no-op callback; a running timed boost and blockNewChest are left as they are.
        /// </summary>
        public void Reset()
        {
            nextBoostConfig = null;
            scheduleWaitForNextChest();
            groupHandler.KillActiveGroup(() => 
            {
            });
        }

        #region ChestHandling

        /// <summary>
        /// Runs the chest command groups; its State decides in Update whether a new chest may start
        /// counting down.
        /// </summary>
        private CommandGroupHandler groupHandler = new CommandGroupHandler();
        private List<Chest> chests = new List<Chest>();
        private CachedCamera camera = new CachedCamera();
        /// <summary>
        /// Config for the chest on screen or about to spawn; SetNextBoost can preset it,
        /// chooseBoost fills it otherwise, and a tap clears it.
        /// </summary>
        private InstantBoostConfig nextBoostConfig;
        /// <summary>
        /// Starts at zero, so once activated the first chest group starts on the first eligible
        /// frame unless scheduleWaitForNextChest has run before.
        /// </summary>
        private float activationTimer;

        /// <summary>
        /// Determines whether a chest is currently active (e.g. on screen).
        /// </summary>
        public bool ChestActive { get { return chestActive; } }
        private bool chestActive;
        /// <summary>
        /// Set on a tap and cleared when a currency reward is paid or a timed boost runs out, so no
        /// new chest counts down in between.
        /// </summary>
        private bool blockNewChest;
        /// <summary>
        /// Base wait before the next chest; grows by 30 per scheduling up to 180 and drops back to
        /// 10 after an hour without any boost use.
        /// </summary>
        private float nextActivationTime = 10;

        private void onCommandGroupCompleted(CommandGroupHandler _commandGroupHandler)
        {
            chestActive = false;
        }

        /// <summary>
        /// Lets outside code restart the wait, with the same growth and reset rules.
        /// </summary>
        public void SignalActivation()
        {
            scheduleWaitForNextChest();
        }

        public void RegisterChest(Chest _chest)
        {
            // Duplicates are not checked; Remove in UnregisterChest drops one entry per call.
            chests.Add(_chest);
        }

        public void UnregisterChest(Chest _chest)
        {
            chests.Remove(_chest);
        }

        /// <summary>
        /// Returns the chest that is associated with a given chest game object name.
        /// </summary>
        /// <param name="_name">The name of the game object.</param>
        /// <returns>Chest that corresponds to the game object.</returns>
        public Chest GetByName(String _name)
        {
            // Linear scan that returns the first registered chest whose object name matches, or
            // null.
            for (int i = 0; i < chests.Count; i++)
            {
                if (chests[i].gameObject.name == _name)
                {
                    return chests[i];
                }
            }
            return null;
        }

        private DateTime GetLastBoostUsage()
        {
            // Starts from a floor three days back, so uses older than that, or no uses at all,
            // yield that floor.
            DateTime longAgo = DateTime.UtcNow.AddDays(-3);
            foreach (List<DateTime> usage in usedBoosts.Values)
            {
                for (int i = 0; i < usage.Count; i++)
                {
                    // Keeps the latest time across all boost ids, so the result is the most recent
                    // use of any boost.
                    if (longAgo.CompareTo(usage[i]) < 0)
                    {
                        longAgo = usage[i];
                    }
                }
            }
            return longAgo;
        }

        /// <summary>
        /// Sets the timer to the next activation.
        /// </summary>
        private void scheduleWaitForNextChest()
        {
            // after a one hour pause, wait for next chest again
            if (DateTime.UtcNow.Subtract(GetLastBoostUsage()).TotalHours > 1)
            {
                nextActivationTime = 10;
            }

            // Random.Range with int bounds returns -20 to 19, so the jitter can push the timer to
            // zero or below and make the chest appear at once; for example a base of 10 and a roll
            // of -15 give -5.
            activationTimer = nextActivationTime + UnityEngine.Random.Range(-20, 20);
            // Successive waits run 10, 40, 70, 100, 130, 160, then 180 from there on, until an
            // idle hour resets the base.
            nextActivationTime += 30;

            if (nextActivationTime > 180)
            {
                nextActivationTime = 180;
            }
        }

        /// <summary>
        /// Persisted in the save; entries older than a config's TimeFrame are pruned lazily by
        /// isBoostAllowed.
        /// </summary>
        private Dictionary<string, List<DateTime>> usedBoosts = new Dictionary<string, List<DateTime>>();

        /// <summary>
        /// Registers the usage of a boost in the user profile.
        /// </summary>
        /// <param name="_config"></param>
        private void storeUsedBoost(InstantBoostConfig _config)
        {
            // Creates the list on first use of an id; times are only appended, so each list stays
            // in ascending order, which isBoostAllowed relies on.
            if (!usedBoosts.ContainsKey(_config.Id))
            {
                usedBoosts.Add(_config.Id, new List<DateTime>());
            }
            usedBoosts[_config.Id].Add(DateTime.UtcNow);

            // Saved at once so a used boost counts against its limit even if the game closes
            // before the next save.
            saveState();
        }

        /// <summary>
        /// Picks a boost depending on the probabilities and the remaining usages in the current time frame.
        /// </summary>
        /// <returns>The boost that was chosen or null if no more boosts are available.</returns>
        private InstantBoostConfig chooseBoost()
        {
            // Only boosts under their usage limits enter the draw.
            List<InstantBoostConfig> relevantBoosts = new List<InstantBoostConfig>();
            for (int i = 0; i < boostConfigs.Length; i++)
            {
                if (isBoostAllowed(boostConfigs[i]))
                {
                    relevantBoosts.Add(boostConfigs[i]);
                }
            }
            if (relevantBoosts.Count > 0)
            {
                float maxProbability = 0;
                for (int i = 0; i < relevantBoosts.Count; i++)
                {
                    // The sum of weights is the draw range; weights 1 and 3 give a range of 4,
                    // where a roll of 0.5 picks the first and a roll of 2.7 the second.
                    maxProbability += relevantBoosts[i].Probability;
                }
                float rand = UnityEngine.Random.Range(0, maxProbability);
                float current = 0;
                for (int i = 0; i < relevantBoosts.Count; i++)
                {
                    current += relevantBoosts[i].Probability;
                    if (rand < current)
                    {
                        return relevantBoosts[i];
                    }
                }
            }
            // Reached when no boost is allowed or no running sum exceeds the roll, for instance
            // when every allowed boost has weight zero.
            return null;
        }

        /// <summary>
        /// Determines whether a certain boost is allowed based on the configured number of usages per time frame,
        /// </summary>
        /// <param name="_config"></param>
        /// <returns></returns>
        private bool isBoostAllowed(InstantBoostConfig _config)
        {
            if (usedBoosts.ContainsKey(_config.Id))
            {
                // TimeFrame is in seconds; with TimeFrame 3600, DrawsInTimeFrame 2 and uses 2
                // hours and 10 minutes ago, the first is dropped, one remains and the boost is
                // allowed.
                DateTime checkFrom = DateTime.UtcNow.AddSeconds(-_config.TimeFrame);
                List<DateTime> usedBoostTimes = usedBoosts[_config.Id];
                // Pops from the front while the oldest time is at or before the window start; this
                // depends on oldest-first order and changes the saved list in place.
                while (usedBoostTimes.Count > 0 && checkFrom.CompareTo(usedBoostTimes[0]) >= 0)
                {
                    usedBoostTimes.RemoveAt(0);
                }
                return usedBoostTimes.Count < _config.DrawsInTimeFrame;
            }
            else
            {
                // With no history the boost is allowed unless its limit is zero or negative, which
                // excludes it entirely.
                return _config.DrawsInTimeFrame > 0;
            }
        }

        /// <summary>
        /// Presets the next chest's reward; Update then skips chooseBoost and uses this config's
        /// rarity.
        /// </summary>
        public void SetNextBoost(InstantBoostConfig _config)
        {
            nextBoostConfig = _config;
        }

        public void CheckTap(Vector2 _position)
        {
            // Taps are ignored while the tutorial blocks the CHEST_TAP button or the manager is
            // paused.
            if (!TutorialManager.Instance.IsButtonAllowed("CHEST_TAP"))
            {
                return;
            }
            if (pause)
            {
                return;
            }
            Ray ray = camera.Main.ScreenPointToRay(_position);
            RaycastHit hit;
            // Only colliders on the layer named Chest are hit, over an effectively unlimited
            // distance.
            bool isHit = Physics.Raycast(ray, out hit, 1e9f, 1 << LayerMask.NameToLayer("Chest"));
            if (isHit)
            {
                // The tutorial is told of the tap for any hit on that layer, even when no Chest
                // component is found.
                TutorialManager.Instance.SimulateButtonClick("CHEST_TAP");
                GameObject gameObject = hit.collider.gameObject;

                Chest chest = gameObject.GetComponent<Chest>();
                if (chest != null)
                {
                    // Stops a new countdown until the reward is settled, either in the currency
                    // branches below or at the boost end in Update.
                    blockNewChest = true;

                    // turn into effect
                    InGameUIController.Instance.ShowCollectChestEffect(chest.transform.position);

                    // The chest object goes back to the pool before the popup opens.
                    PooledObjectManager.Instance.ReleaseObject(chest.gameObject);

                    MainMenu mainMenu = FindObjectOfType<MainMenu>();
                    // Copied to a local because the field is cleared right away and the popup
                    // callback runs later.
                    InstantBoostConfig config = nextBoostConfig;
                    nextBoostConfig = null;
                    // The callback receives whether the reward was doubled; each matching branch
                    // then triples the amount or duration.
                    mainMenu.ShowInstantBoostPopup(config, _doubled =>
                    {
                        // The use is recorded and saved before the reward is applied, for every
                        // type.
                        storeUsedBoost(config);
                        
                        if (config.Type == InstantBoostType.Credits)
                        {
                            // The configured amount is turned into credits through
                            // CalculateIdleCredits rather than paid as is.
                            double amount = GameUtil.CalculateIdleCredits(config.Amount);
                            if (_doubled)
                            {
                                amount *= 3;
                            }
                            WalletManager.Instance.AddCredits(amount, true);
                            // Currency rewards finish at once, so the block lifts and a new wait
                            // is scheduled here.
                            blockNewChest = false;
                            scheduleWaitForNextChest();
                        }

                        if (config.Type == InstantBoostType.Diamonds)
                        {
                            float amount = config.Amount;
                            if (_doubled)
                            {
                                amount *= 3;
                            }
                            WalletManager.Instance.AddDiamonds(amount, true);
                            TrackingUtility.TrackCurrencyGiven("InstantBoost", "Diamonds", amount);
                            blockNewChest = false;
                            scheduleWaitForNextChest();
                        }

                        if (config.Type == InstantBoostType.MGSpeed)
                        {
                            InstantBoostUI.Instance.Activate(config);
                            // Timed boosts keep blockNewChest set until Update sees boostTimer run
                            // out; a Duration of 30 doubled gives 90.
                            boostActive = true;
                            boostTimer = config.Duration;
                            if (_doubled)
                            {
                                boostTimer *= 3;
                            }
                            InstantBoostUI.Instance.UpdateDuration(boostTimer);
                            BoostManager.Instance.AddTemporaryBoost(BoostType.MachineGunSpeedInc, config.Amount);

                            // The amount is captured so the end action removes the same value that
                            // was added.
                            float boost = config.Amount;
                            boostEndedAction = () =>
                            {
                                BoostManager.Instance.RemoveTemporaryBoost(BoostType.MachineGunSpeedInc, boost);
                            };
                        }

                        if (config.Type == InstantBoostType.MGDamage)
                        {
                            InstantBoostUI.Instance.Activate(config);
                            boostActive = true;
                            boostTimer = config.Duration;
                            if (_doubled)
                            {
                                boostTimer *= 3;
                            }
                            InstantBoostUI.Instance.UpdateDuration(boostTimer);
                            BoostManager.Instance.AddTemporaryBoost(BoostType.MachineGunDamageInc, config.Amount);

                            float boost = config.Amount;
                            boostEndedAction = () =>
                            {
                                BoostManager.Instance.RemoveTemporaryBoost(BoostType.MachineGunDamageInc, boost);
                            };
                        }

                        if (config.Type == InstantBoostType.MissileDamage)
                        {
                            InstantBoostUI.Instance.Activate(config);
                            boostActive = true;
                            boostTimer = config.Duration;
                            if (_doubled)
                            {
                                boostTimer *= 3;
                            }
                            InstantBoostUI.Instance.UpdateDuration(boostTimer);
                            BoostManager.Instance.AddTemporaryBoost(BoostType.MissileDamageInc, config.Amount);

                            float boost = config.Amount;
                            boostEndedAction = () =>
                            {
                                BoostManager.Instance.RemoveTemporaryBoost(BoostType.MissileDamageInc, boost);
                            };
                        }

                        if (config.Type == InstantBoostType.MissileStorm)
                        {
                            InstantBoostUI.Instance.Activate(config);
                            boostActive = true;
                            boostTimer = config.Duration;
                            if (_doubled)
                            {
                                boostTimer *= 3;
                            }
                            InstantBoostUI.Instance.UpdateDuration(boostTimer);

                            // This boost changes no BoostManager value; it starts a storm on the
                            // player ship's launcher and the end action stops it.
                            ShipManager.Instance.PlayerShip.MissileLauncher.StartInstantMissileStorm();

                            boostEndedAction = () =>
                            {
                                ShipManager.Instance.PlayerShip.MissileLauncher.StopInstantMissileStorm();
                            };
                        }
                    });
                }
            }
        }

        #endregion
        #region ChestActivation

        /// <summary>
        /// Activates the chest manager.
        /// </summary>
        public void ActivateChests()
        {
            // Chests count down only once this is set, and it is saved so the state survives
            // restarts.
            activated = true;
            saveState();
        }

        /// <summary>
        /// Directly triggers a config. The chest popping up is equal to the usual activation of a chest.
        /// </summary>
        /// <param name="_chestGroup"></param>
        public void TriggerChestGroup(CommandGroup _chestGroup)
        {
            // Only gold and silver chest groups are accepted, others are ignored; no config is
            // chosen here, so a tap still takes its reward from nextBoostConfig.
            if (_chestGroup.Type == CommandGroup.CommandGroupType.GoldChest || _chestGroup.Type == CommandGroup.CommandGroupType.SilverChest)
            {
                groupHandler.ActivateGroup(_chestGroup, -1, () =>
                {
                    chestActive = true;
                });
            }
        }

        #endregion

        private void Update()
        {
            if (pause)
            {
                return;
            }
            if (activated)
            {
                if (!blockNewChest)
                {
                    // The countdown runs only while no command group is active and neither a
                    // cutscene nor a boss fight is in progress; time spent in those does not
                    // count.
                    if (groupHandler.State == CommandGroupHandler.HandlerState.NoGroupActive &&
                        !TimeManager.CutsceneActive &&
                        !GameProgressManager.Instance.IsBossFightInProgress)
                    {
                        activationTimer -= TimeManager.DeltaTime;
                        if (activationTimer <= 0)
                        {
                            // A preset config from SetNextBoost wins; otherwise one is drawn when
                            // the timer expires, and a failed draw leads to a new wait below.
                            if (nextBoostConfig == null)
                            {
                                nextBoostConfig = chooseBoost();
                            }
                            if (nextBoostConfig != null)
                            {
                                CommandGroup group = null;
                                // Rarity picks the pool of chest groups; chestActive turns true
                                // through the handler's callback.
                                if (nextBoostConfig.Rarity == InstantBoostRarity.Silver)
                                {
                                    group = CommandGroupHelper.Instance.GetRandomSilverChestGroup();
                                }
                                if (nextBoostConfig.Rarity == InstantBoostRarity.Gold)
                                {
                                    group = CommandGroupHelper.Instance.GetRandomGoldChestGroup();
                                }
                                // The timer stays at or below zero here; only a reward, a boost
                                // end, a failed draw, Reset or SignalActivation schedule a new
                                // wait.
                                groupHandler.ActivateGroup(group, -1, () =>
                                {
                                    chestActive = true;
                                });
                            }
                            // if nullptr, choose boost to fresh again anyway
                            else
                            {
                                scheduleWaitForNextChest();
                            }
                        }
                    }
                }
            }
            // The boost timer runs apart from the chest checks and pauses during cutscenes; on
            // expiry it lifts the chest block and schedules the next wait.
            if (boostActive && !TimeManager.CutsceneActive)
            {
                boostTimer -= TimeManager.DeltaTime;

                if (boostTimer <= 0)
                {
                    boostActive = false;
                    blockNewChest = false;
                    scheduleWaitForNextChest();
                    InstantBoostUI.Instance.Deactivate();
                    if (boostEndedAction != null)
                    {
                        // Cleared before invoking so the action runs once per boost.
                        System.Action value = boostEndedAction;
                        boostEndedAction = null;
                        value();
                    }
                }
                else
                {
                    InstantBoostUI.Instance.UpdateDuration(boostTimer);
                }
            }
        }

        /// <summary>
        /// True from a timed boost's start until boostTimer reaches zero in Update.
        /// </summary>
        private bool boostActive;
        private float boostTimer;

        private System.Action boostEndedAction;
    }
}
