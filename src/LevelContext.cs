/*
 * Runs the in-level game loop as a scene singleton. Start resets the per-level managers and
 * applies any pending ascension sector jump, then the level alternates between normal enemy
 * command groups, boss fights and hyper-speed sector jumps. Control moves through callbacks: the
 * command-group completion event and the fade and transition callbacks re-enter
 * onCommandGroupCompleted, which decides what comes next. A boss fight adds a lethal-damage
 * handler and a boss-completion handler, and the win, escape and give-up paths remove them again.
 * triggerGroups gates automatic triggering, and Ascent ends the level by handing queued wallet
 * transactions to the next scene.
 */
using System;
using System.Collections.Generic;
using aldetor.balancing;
using aldetor.config;
using aldetor.microfire;
using aldetor.objectives;
using aldetor.savegame;
using aldetor.statistics;
using aldetor.tracking;
using aldetor.ui;
using aldetor.util;
using Facebook.Unity;
using UnityEngine;

namespace aldetor
{
    /// <summary>
    /// Singleton MonoBehaviour that owns the level flow. Gameplay work is delegated to the manager
    /// singletons, and this class only chooses the order in which they run.
    /// </summary>
    public class LevelContext : MonoBehaviour
    {
        /// <summary>
        /// Raises the boss and escape button events that Start subscribes to.
        /// </summary>
        public GameProgressUI   ProgresUI;
        public NotificationsPanelUI NotificationUI;
        
        /// <summary>
        /// Screen pushed after a boss win when the rating conditions in onBossGroupCompleted hold.
        /// </summary>
        public IScreen          RatingPopup;

        [Header("Sub-Context")]
        public HyperDriveContext HyperDrive;

        /// <summary>
        /// The first LevelContext to run Awake. Later duplicates destroy themselves.
        /// </summary>
        private static LevelContext         instance;
        /// <summary>
        /// Starts true, so the loop triggers level groups as soon as the level begins.
        /// </summary>
        private bool                        triggerGroups = true;
        
        /// <summary>
        /// Null before the first Awake and after the registered instance is destroyed.
        /// </summary>
        public static LevelContext Instance
        {
            get { return instance; }
        }

        private void Awake()
        {
            // Instance IDs are compared so that a second LevelContext in the scene removes its own
            // GameObject and the first one stays registered.
            if (instance != null && instance.GetInstanceID() != GetInstanceID())
            {
                Destroy(gameObject);
            }
            else
            {
                instance = this;
                if (HyperDrive != null)
                {
                    // Only the surviving instance passes itself to the hyper drive.
                    HyperDrive.SetLevelContext(this);
                }
            }
        }

        private void OnDestroy()
        {
            // Only the registered instance clears the static field, so destroying a rejected
            // duplicate cannot null out the live singleton.
            if (instance != null && instance.GetInstanceID() == GetInstanceID())
            {
                instance = null;
            }
        }
        
        private void Start()
        {
            // Puts game speed back to normal at level start. Other paths change it, for example
            // onBeforeLethalPlayerDamage fades it to 0.
            TimeManager.Instance.SetTimeFactor(1.0f);
            EnemyManager.Instance.Reset();
            
            TutorialManager.Instance.RegisterToGameEvents();
            TutorialManager.Instance.Reset();

            BoostManager.Instance.ResetTemporaryBoosts();
            
            ObjectivesManager.Instance.RegisterToGameEvents();
            
            PromotionManager.Instance.CheckActivePromotion();
            
            // Ascension?
            int initialSector = GameContext.Instance.AscensionSector;
            // Sector 1 skips nothing, so the jump and the catch-up rewards run only for a higher
            // sector that GameContext marked as set.
            if (initialSector > 1 && GameContext.Instance.HasAscensionSectorSet)
            {
                GameProgressManager.Instance.PremiumSectorJump(initialSector, true);
                
                // Add credits and ship upgrade for sectors skipped
                double newCredits = 0d;
                // Catch-up rewards for every skipped sector. With initialSector 4, sectors 1 to 3
                // each add enemy credits × enemy count × credit boost. Each boss sector among them
                // also adds its boosted dark matter straight to the wallet.
                for(int i=1; i<initialSector; ++i)
                {
                    newCredits += SectorBalancing.Instance.GetEnemyCredits(i) * 
                                  SectorBalancing.Instance.GetEnemyCountForSector(i) * 
                                  BoostManager.Instance.GetBoostedValue(BoostQueryType.CreditsDropLevel);
                    if (SectorBalancing.Instance.HasBoss(i))
                    {
                        WalletManager.Instance.AddCollectedDarkMatter(SectorBalancing.Instance.GetGenericBalancing(SectorBalancingType.DarkMatter, i) *
                                                                      BoostManager.Instance.GetBoostedValue(BoostQueryType.DarkMatter), true);
                    }
                }
                WalletManager.Instance.AddCredits(newCredits);
                // The full sum is credited first. A quarter of it then becomes an upgrade budget:
                // 1000 credits give a budget of 250.
                newCredits *= 0.25; // 25% of all credits gained go into upgrading
                
                // Upgrade machine gun with leftover credits
                while (newCredits > 0)
                {
                    // The cost is read again before each upgrade, so rising costs count. With a
                    // budget of 250 and costs of 100 each, three upgrades happen (250, 150, 50,
                    // then -50), so the last one can go past the budget.
                    double upgradeCost = ShipManager.Instance.GetShipPropertyUpgradeCost(ShipPropertyType.MachineGun);
                    newCredits -= upgradeCost;
                    ShipManager.Instance.UpgradeShipProperty(ShipPropertyType.MachineGun);
                }
                
                // Match other ship upgrades to machine gun level - 1
                int machineGunUpgradeDepth = ShipManager.Instance.GetLevel(ShipPropertyType.MachineGun) - 1;
                ShipManager.Instance.UpgradeShipProperty(ShipPropertyType.Missile, machineGunUpgradeDepth);
                ShipManager.Instance.UpgradeShipProperty(ShipPropertyType.Hull, machineGunUpgradeDepth);
                ShipManager.Instance.UpgradeShipProperty(ShipPropertyType.Abilities, machineGunUpgradeDepth);
            }
            // Cleared whether or not a jump happened, so the ascension sector affects only this
            // one level start.
            GameContext.Instance.ClearAscensionSector();
            
            // Every completed level group re-enters onCommandGroupCompleted, which keeps the loop
            // running.
            CommandGroupManager.Instance.CommandGroupCompleted += onCommandGroupCompleted;
            ProgresUI.BossButtonClicked += onBossButtonClicked;
            ProgresUI.EscapeButtonClicked += onEscapeButtonClicked;
            
            // The ship is requested now, but it is created only after the object pools finish
            // prefetching, inside the callback below.
            ShipManager.Instance.RequirePlayerShip();
            PooledObjectManager.Instance.AddPrefetchCompletedCallback(() =>
            {
                // Creates the ship and hooks its Died event before the fade-in, so the ship exists
                // when the first group starts.
                ensurePlayerShip();
                
                // Instantiate player ship immediately instead of having a junk pure visual ship in menu
                // we could do the whole fading thing too but it would rather look strange
                CanvasFader.Instance.FadeToTransparent(0.5f, () =>
                {
                    TutorialManager.Instance.TriggerTutorial();
                    // The first call that starts the group loop. Later calls come from the
                    // completion event and the transition callbacks.
                    onCommandGroupCompleted();
                });
            });
            
            // Immediately after entering the game we are allowed to fire again
            InstantBoostManager.Instance.SignalActivation();
        }

        /// <summary>
        /// Creates a ship only when there is none or the current one is dead. A living ship keeps
        /// its existing subscriptions, so Died is never hooked twice on the same ship here.
        /// </summary>
        private void ensurePlayerShip()
        {
            if (ShipManager.Instance.PlayerShip == null || !ShipManager.Instance.PlayerShip.IsAlive)
            {
                PlayerShip _newShip = ShipManager.Instance.InstatiatePlayerShip();
                // Without this hook, a ship dying outside a boss fight would never restart the
                // level group.
                _newShip.Destructible.Died += onPlayerDied;
            }
        }

        /// <summary>
        /// If no group is running, the loop resumes immediately, because no completion event will
        /// come to restart it.
        /// </summary>
        public void EnableAutoTrigger()
        {
            triggerGroups = true;
            if (CommandGroupManager.Instance.CurrentState == statemachine.CommandGroupHandler.HandlerState.NoGroupActive)
            {
                onCommandGroupCompleted();
            }
        }

        public void DisableAutoTrigger()
        {
            // Blocks only the triggerGroups branch of onCommandGroupCompleted. A completed sector
            // without a boss still jumps.
            triggerGroups = false;
        }

        /// <summary>
        /// Runs the same decision a finished group would, without waiting for a completion event.
        /// </summary>
        public void TriggerDefaultBehaviour()
        {
            onCommandGroupCompleted();
        }
        
        /// <summary>
        /// Central decision after a group ends. A completed sector with no boss jumps right away. A
        /// completed boss sector starts the boss, unless the last boss failed and the hyper drive
        /// is off. Any other case starts a normal level group, unless the hyper drive is active.
        /// </summary>
        private void onCommandGroupCompleted()
        {
            PlayerShip _ship = ShipManager.Instance.PlayerShip;
            
            // NOTE: Make ported shots survive until impact, even if triggered command group over
            if (_ship != null)
            {
                // The ship is healed and protected between groups. The boss and level-group
                // branches turn protection off again. The jump branch leaves it on until the jump
                // calls this method again.
                _ship.Destructible.SetInvincible(true);
                _ship.Destructible.RestoreHealth();
            }
            
            // The boss check uses the current sector number, because the sector is only increased
            // later, by the transaction queued for the jump.
            int nextSector = GameProgressManager.Instance.CurrentSector;
            if (GameProgressManager.Instance.SectorCompleted &&
                !SectorBalancing.Instance.HasBoss(nextSector))
            {
                // trigger next sector without boss -> jump instantly
                jumpToNextSector(GameProgressManager.Instance.QueueIncSectorTransaction());
            }
            else if (triggerGroups)
            {
                // While LastBossFailed is set and the hyper drive is off, a completed boss sector
                // falls through to the level-group branch. The boss then starts only through
                // onBossButtonClicked.
                if (GameProgressManager.Instance.SectorCompleted &&
                    SectorBalancing.Instance.HasBoss(nextSector) && 
                    (!GameProgressManager.Instance.LastBossFailed || HyperDrive.Active))
                {
                    // trigger next sector with boss -> show animation, fight boss before next sector
                    GameProgressManager.Instance.OnBossFightStarted();
                    // Marked before the intro starts, so intro time is counted as part of the boss
                    // fight.
                    SectorStatistics.Instance.MarkBossStart();
                    
                    // The cutscene lasts as long as the intro. The boss handlers and the boss
                    // group are attached only in the intro's end callback.
                    TimeManager.Instance.SetCutsceneActive(true);
                    _ship.Destructible.SetInvincible(false);
                    InGameTransitionManager.Instance.ShowBossIntroduction(()=>
                    {
                        TimeManager.Instance.SetCutsceneActive(false);
                        _ship.BeforeLethalPlayerDamage       += onBeforeLethalPlayerDamage;
                        CommandGroupManager.Instance.BossGroupCompleted += onBossGroupCompleted;
                        CommandGroupManager.Instance.TriggerBossGroup();
                    });
                }
                else
                {
                    _ship.Destructible.SetInvincible(false);
                    
                    if (!HyperDrive.Active)
                    {
                        // trigger followup sector -> wait for completion
                        CommandGroupManager.Instance.TriggerLevelGroup();
                    }
                }
            }
        }
        
        /// <summary>
        /// The sector transaction runs in the middle of the hyper-speed fade. Steps placed before
        /// it see the old sector and steps placed after it see the new one.
        /// </summary>
        private void jumpToNextSector(Action _sectorTransaction)
        {
            TimeManager.Instance.SetCutsceneActive(true);
            
            InGameTransitionManager.Instance.FadeInHyperSpeed(() =>
            {
                // The Facebook SDK event is sent only when the SDK is initialized, and it reports
                // the sector number before the increase.
                if (FB.IsInitialized)
                {
                    Dictionary<string, object> _parameters = new Dictionary<string, object>();
                    _parameters.Add("sector", GameProgressManager.Instance.CurrentSector);
                    FacebookManager.Instance.TrackEvent ("SectorCompleted", _parameters);
                }
                
                // The end mark must come before the transaction and the start mark after it, so
                // each mark is recorded against the sector it belongs to.
                SectorStatistics.Instance.MarkSectorEnd();
                
                // A null transaction is allowed: the jump then plays but the sector stays the
                // same.
                if(_sectorTransaction != null)
                {
                    _sectorTransaction();
                }
                
                // Checked after the increase, so notification registration happens from the jump
                // that reaches sector 4 onward.
                if(GameProgressManager.Instance.CurrentSector >= 4)
                {
                    NotificationUtil.RegisterForNoticiations();
                }
                
                SectorStatistics.Instance.MarkSectorStart();
                    
                GameProgressManager.Instance.OnBossFightEnded();
                LevelBackgroundManager.Instance.UpdateSectorBackground();
                
                InGameTransitionManager.Instance.FadeOutHyperSpeed(()=>
                {
                    TimeManager.Instance.SetCutsceneActive(false);
                
                    // Calls the decision method again only if nothing has started meanwhile, so a
                    // running group is not triggered twice.
                    if (CommandGroupManager.Instance.CurrentState == statemachine.CommandGroupHandler.HandlerState.NoGroupActive)
                    {
                        // trigger followup sector -> wait for completion
                        onCommandGroupCompleted();
                    }            
                });
            });
        }

        /// <summary>
        /// Player-started boss fight. The active level group is killed first, and the ship is
        /// healed and protected until the intro ends.
        /// </summary>
        private void onBossButtonClicked()   // the player wants to fight the BOSS
        {
            PlayerShip _ship = ShipManager.Instance.PlayerShip;
            _ship.Destructible.SetInvincible(true);
            _ship.Destructible.RestoreHealth();
            
            TimeManager.Instance.SetCutsceneActive(true);
            CommandGroupManager.Instance.KillActiveGroup(() =>
            {
                GameProgressManager.Instance.OnBossFightStarted();
                SectorStatistics.Instance.MarkBossStart();
                
                InGameTransitionManager.Instance.ShowBossIntroduction(()=>
                {
                    TimeManager.Instance.SetCutsceneActive(false);
                    // The ship is read again from ShipManager instead of using the one captured
                    // before the intro.
                    _ship = ShipManager.Instance.PlayerShip;
                        
                    _ship.BeforeLethalPlayerDamage += onBeforeLethalPlayerDamage;
                    _ship.Destructible.SetInvincible(false);
                    CommandGroupManager.Instance.BossGroupCompleted += onBossGroupCompleted;
                    CommandGroupManager.Instance.TriggerBossGroup();
                });
            });
        }
        
        private void onEscapeButtonClicked()     // the player wants to run away :C
        {
            escapeBossFight();
        }

        /// <summary>
        /// Shared exit path for a boss fight the player leaves. It stops the hyper drive, records
        /// the loss, and makes the ship and the boss group invincible so that nothing dies during
        /// the respawn animation.
        /// </summary>
        private void escapeBossFight()
        {
            if (HyperDrive.Active)
            {
                HyperDrive.StopHyperDrive();
            }

            SectorStatistics.Instance.MarkBossEnd(false);
            
            PlayerShip _ship = ShipManager.Instance.PlayerShip;
            _ship.Destructible.SetInvincible(true);
            _ship.Destructible.RestoreHealth();
            // Detached now, so a lethal hit during the escape cannot open the died dialog.
            _ship.BeforeLethalPlayerDamage -= onBeforeLethalPlayerDamage;
            
            TimeManager.Instance.SetCutsceneActive(true);
            ProjectileManager.Instance.DisarmAll();
            CommandGroupManager.Instance.MakeGroupInvincible(true);
            // ShowPlayerRespawn takes two callbacks. The first removes the old ship, and the
            // second rebuilds the level after the animation.
            InGameTransitionManager.Instance.ShowPlayerRespawn(()=>
            {
                _ship = ShipManager.Instance.PlayerShip;
                // Died is detached before DestroyPlayerShip, so removing the ship does not run
                // onPlayerDied.
                _ship.Destructible.Died -= onPlayerDied;
                ShipManager.Instance.DestroyPlayerShip();
            },
            ()=>
            {
                // Detached before the group is killed, so the boss win handler is not reached from
                // the escape path.
                CommandGroupManager.Instance.BossGroupCompleted -= onBossGroupCompleted;
                CommandGroupManager.Instance.KillActiveGroup(() =>
                {
                    CanvasFader.Instance.FadeToBlack(2.0f, ()=> 
                    {
                        ProjectileManager.Instance.KillAll();
                        AbilityManager.Instance.ResetAbilities();
                        
                        GameProgressManager.Instance.OnBossFightEnded();
                        // This flag is what makes the next onCommandGroupCompleted choose level
                        // groups instead of starting the boss again.
                        GameProgressManager.Instance.SetLastBossFailed();
                        
                        ShipManager.Instance.InstatiatePlayerShip();

                        CanvasFader.Instance.FadeToTransparent(2.0f, ()=> 
                        {
                            _ship = ShipManager.Instance.PlayerShip;
                            // Died is hooked only after the fade-in, together with turning
                            // protection off.
                            _ship.Destructible.Died += onPlayerDied;
                            _ship.Destructible.SetInvincible(false);
                            
                            TimeManager.Instance.SetCutsceneActive(false);
                            
                            if (!HyperDrive.Active)
                            {
                                CommandGroupManager.Instance.TriggerLevelGroup();
                            }
                        });
                    });
                });
            });
        }
        
        /// <summary>
        /// Runs just before a hit would kill the ship during a boss fight. The handler detaches
        /// itself first so it cannot fire again while the dialog is open. Time is faded to 0 over
        /// 0.3 seconds.
        /// </summary>
        private void onBeforeLethalPlayerDamage()
        {
            PlayerShip _ship = ShipManager.Instance.PlayerShip;
            _ship.BeforeLethalPlayerDamage -= onBeforeLethalPlayerDamage;
            _ship.Destructible.SetInvincible(true);
            CommandGroupManager.Instance.MakeGroupInvincible(true);
            TimeManager.Instance.FadeTimeFactor(0, 0.3f, SplineEasing.CubicOut);

            InGameTransitionManager.Instance.ShowPlayerDied((bool _continue) =>
            {
                // Continue: counts a repair, heals the ship, resets abilities and hooks this
                // handler again, so the next lethal hit opens the dialog again.
                if (_continue)
                {
                    SectorStatistics.Instance.CountRepair();
                    
                    CommandGroupManager.Instance.MakeGroupInvincible(false);
                    _ship = ShipManager.Instance.PlayerShip;
                    _ship.Destructible.RestoreHealth();
                    _ship.Destructible.SetInvincible(false);
                    
                    // reset abilities, otherwise the player will get into troubles with bosses as his drones won't do any damage any more
                    AbilityManager.Instance.ResetAbilities();
                    
                    _ship.BeforeLethalPlayerDamage += onBeforeLethalPlayerDamage;

                    TimeManager.Instance.FadeTimeFactor(1.0f, 0.3f, SplineEasing.CubicOut);
                }
                else
                {
                    // Give up: the same cleanup as escapeBossFight. The lethal-damage handler was
                    // already detached at the top of this method.
                    if (HyperDrive.Active)
                    {
                        HyperDrive.StopHyperDrive();
                    }
                
                    CommandGroupManager.Instance.BossGroupCompleted -= onBossGroupCompleted;
                    
                    SectorStatistics.Instance.MarkBossEnd(false);
                    
                    TimeManager.Instance.SetCutsceneActive(true);
                    ProjectileManager.Instance.DisarmAll();

                    // fast motion has been set to zero. let's fade him back for the animation
                    TimeManager.Instance.FadeTimeFactor(1.0f, 0.3f, SplineEasing.CubicOut);
                    
                    InGameTransitionManager.Instance.ShowPlayerRespawn(()=>
                    {
                        _ship = ShipManager.Instance.PlayerShip;
                        // The ship may already be gone, so this path checks for null, unlike the
                        // escape path.
                        if (_ship != null)
                        {
                            _ship.Destructible.Died -= onPlayerDied;
                            ShipManager.Instance.DestroyPlayerShip();
                        }
                    },
                    ()=>
                    {
                        CommandGroupManager.Instance.KillActiveGroup(() =>
                        {
                            CanvasFader.Instance.FadeToBlack(2.0f, ()=> 
                            {
                                ProjectileManager.Instance.KillAll();
                                AbilityManager.Instance.ResetAbilities();
                                
                                GameProgressManager.Instance.OnBossFightEnded();
                                GameProgressManager.Instance.SetLastBossFailed();
                                
                                // The new instance is returned directly here and gets its Died
                                // handler before the fade-in.
                                _ship = ShipManager.Instance.InstatiatePlayerShip();
                                _ship.Destructible.Died += onPlayerDied;
    
                                CanvasFader.Instance.FadeToTransparent(2.0f, ()=> 
                                {
                                    _ship = ShipManager.Instance.PlayerShip;
                                    _ship.Destructible.RestoreHealth();
                                    _ship.Destructible.SetInvincible(false);
                                    
                                    TimeManager.Instance.SetCutsceneActive(false);
                                    
                                    if (!HyperDrive.Active)
                                    {
                                        CommandGroupManager.Instance.TriggerLevelGroup();
                                    }
                                });
                            });
                        });
                    });
                }
            });
        }
        
        /// <summary>
        /// Fired when the boss group ends. Both boss handlers are removed and the ship is healed
        /// and protected in every case. On failure nothing else is started here.
        /// </summary>
        private void onBossGroupCompleted(bool _success)
        {
            CommandGroupManager.Instance.BossGroupCompleted -= onBossGroupCompleted;
            PlayerShip _ship = ShipManager.Instance.PlayerShip;
            _ship.BeforeLethalPlayerDamage -= onBeforeLethalPlayerDamage;
            _ship.Destructible.RestoreHealth();
            _ship.Destructible.SetInvincible(true);
            
            SectorStatistics.Instance.MarkBossEnd(_success);
            
            if (_success)
            {
                TimeManager.Instance.SetCutsceneActive(true);
                ProjectileManager.Instance.DisarmAll();

                // Boss dark matter is the sector's balancing value times the dark matter boost.
                // Only a transaction is queued here, and it runs when the reward screen applies
                // it.
                double _baseDarkMatter = SectorBalancing.Instance.GetGenericBalancing(SectorBalancingType.DarkMatter, GameProgressManager.Instance.CurrentSector) 
                                         * BoostManager.Instance.GetBoostedValue(BoostQueryType.DarkMatter);
                Action _addDmTransaction = WalletManager.Instance.QueueTransaction(WalletManager.TransactionCmdType.AddCollectedDarkMatter, _baseDarkMatter);
                
                // Queued now but executed inside jumpToNextSector, so the sector advances only
                // once the jump animation is running.
                Action _sectorTransaction = GameProgressManager.Instance.QueueIncSectorTransaction();
                
                // create defeat boss screen
                Action _addAbilityUnlockTransaction = null;

                PremiumRewardScreen.Config _config = ShopHelper.Instance.CreateRewardConfig();
                _config.AddTransaction(_addDmTransaction);
                _config.Intro = PremiumRewardScreen.IntroType.BossDefeated;
                
                // add free credits
                double _maxCredits = SectorBalancing.Instance.GetEnemyCredits(GameProgressManager.Instance.CurrentSector) * 150.0;
                _maxCredits *= BoostManager.Instance.GetBoostedValue(BoostQueryType.CreditsDropLevel);
                Action _addCreditsTransaction = WalletManager.Instance.QueueTransaction(WalletManager.TransactionCmdType.AddCredits, _maxCredits);
                _config.SetCredits(_maxCredits, _addCreditsTransaction);

                // add ability
                PlayerShipAbilityConfig _ability = AbilityManager.Instance.GetAbilityUnlock(GameProgressManager.Instance.HighestSector);
                if (_ability != null)
                {
                    _addAbilityUnlockTransaction = ShipManager.Instance.QueueAssignAbility(_ability);
                    _config.SetAbility(_ability, _addAbilityUnlockTransaction);
                }

                ShopHelper.Instance.ShowPremiumPurchasedFX(_config, () =>
                {
                    GameContext _gameCtx = GameContext.Instance;
                    // The rating popup appears only at sector 12, for at most three ascensions,
                    // and when GameContext allows it. Both branches end with the same sector jump.
                    if (GameProgressManager.Instance.CurrentSector == 12 
                    && GameProgressManager.Instance.Ascensions <= 3
                    && _gameCtx.ShouldShowRatingPopup)
                    {
                        RatingPopupScreen.Config _ratingConfig = new RatingPopupScreen.Config();
                        _ratingConfig.EndedCallback = (RatingPopupScreen.RatingResult _result) =>
                        {
                            // Tracked together with how many times the popup has been shown,
                            // before the result is stored.
                            TrackingUtility.TrackRating(_result, _gameCtx.RatingPopupShownCount);
                            
                            _gameCtx.SetRatingPopupResult(_result);
                            // Rate opens the store page and Mail opens a mail draft. Either way
                            // the sector jump follows.
                            if (_result == RatingPopupScreen.RatingResult.Rate)
                            {
                                Application.OpenURL("market://details?id=com.example.spacegame");
                            }

                            if (_result == RatingPopupScreen.RatingResult.Mail)
                            {
                                string mail = "support@studio.example";
                                string subject = WWW.EscapeURL("Idle Space Feedback").Replace("+", "%20");

                                Application.OpenURL("mailto:" + mail + "?subject=" + subject);
                            }
                            
                            jumpToNextSector(_sectorTransaction);
                        };
                        ScreenController.MenuInstance.PushScreen(RatingPopup, _ratingConfig); 
                    }
                    else
                    {
                        jumpToNextSector(_sectorTransaction);
                    }    
                });
            }
        }
        
        /// <summary>
        /// Detaches first, so each ship instance runs this at most once. During a boss fight this
        /// method only starts the cutscene.
        /// </summary>
        private void onPlayerDied(Destructible _destructible)
        {
            _destructible.Died -= onPlayerDied;
            
            TimeManager.Instance.SetCutsceneActive(true);
            
            if (!GameProgressManager.Instance.IsBossFightInProgress)
            {
                CommandGroupManager.Instance.KillActiveGroup(() =>
                {
                    CanvasFader.Instance.FadeToBlack(2.0f, ()=> 
                    {
                        // Scans the scene for the menu. If no menu is found, the highlight is
                        // skipped.
                        MainMenu _mainMenu = FindObjectOfType<MainMenu>();
                        if (_mainMenu != null)
                        {
                            _mainMenu.TriggerUpgradeNowHighlight();
                        }

                        AbilityManager.Instance.ResetAbilities();
                        // The old ship is dead, so this creates a new one and hooks its Died
                        // handler.
                        ensurePlayerShip();
                        
                        CanvasFader.Instance.FadeToTransparent(2.0f, ()=> 
                        {
                            TimeManager.Instance.SetCutsceneActive(false);
                            if (!HyperDrive.Active)
                            {
                                CommandGroupManager.Instance.TriggerLevelGroup();
                            }
                        });
                    });
                });
            }
        }

        public void CheatToSectorEnd()
        {
            // Works only when the debug UI is enabled and enemies remain in the sector.
            if (ClientInfoManager.Instance.ShowDebugUI)
            {
                if (GameProgressManager.Instance.LeftEnemiesInSector > 0)
                {
                    // Pays out the credits for the skipped enemies. Example: 10 credits × 7
                    // remaining × 1.5 boost = 105.
                    double _credits = SectorBalancing.Instance.GetEnemyCredits(GameProgressManager.Instance.CurrentSector) * 
                                      GameProgressManager.Instance.LeftEnemiesInSector * 
                                      BoostManager.Instance.GetBoostedValue(BoostQueryType.CreditsDropLevel);
                    
                    WalletManager.Instance.AddCredits(_credits, true);
                    GameProgressManager.Instance.CheatToSectorEnd();
                    
                    CommandGroupManager.Instance.KillActiveGroup(() =>
                    {
                        // After the group is killed, the normal decision runs and sees the sector
                        // as completed.
                        onCommandGroupCompleted();
                    });
                }
            }
        }

        /// <summary>
        /// Resets the run for a new ascension. Progress, credits, ship levels and abilities are
        /// cleared behind a black fade. The rewards and their queued transactions are stored in
        /// InterSceneContext for the next scene, and Start later reads the start sector from
        /// GameContext.
        /// </summary>
        public void Ascent(double _darkMatter, double _missileStorms, double _credits, int _startSector)
        {
            TimeManager.Instance.SetCutsceneActive(true);
            TimeManager.Instance.SetTimeFactor(1.0f);
            // Instant boosts are paused while the group is killed and the scene fades out, then
            // reset once the fade is black.
            InstantBoostManager.Instance.SetPause(true);
            CommandGroupManager.Instance.KillActiveGroup(() =>
            {
                CanvasFader.Instance.FadeToBlack(0.5f, ()=> 
                {
                    GameProgressManager.Instance.Ascend();
                    WalletManager.Instance.ClearCredits();
                    ShipManager.Instance.ResetLevels();

                    GameProgressManager.Instance.OnBossFightEnded();

                    AbilityManager.Instance.ResetAbilities();
                    
                    InstantBoostManager.Instance.Reset();
                    TimeManager.Instance.SetCutsceneActive(false);
                    
                    // A one-time flag passed through InterSceneContext to the next scene.
                    InterSceneContext.Instance.Set("IGNORE_IDLE_REWARD_ONCE", true);
                    
                    InterSceneContext.Instance.Set ("ASC_DARKMATTER", _darkMatter);
                    // The dark matter transaction clears the balance before adding, unlike the
                    // credit and missile storm transactions, which only add.
                    InterSceneContext.Instance.Set ("ASC_DARKMATTER_TRANSACTION", WalletManager.Instance.QueueTransaction (WalletManager.TransactionCmdType.ClearAndAddDarkMatter, _darkMatter));

                    InterSceneContext.Instance.Set ("ASC_MISSILESTORM", _missileStorms);
                    InterSceneContext.Instance.Set ("ASC_MISSILESTORM_TRANSACTION", WalletManager.Instance.QueueTransaction (WalletManager.TransactionCmdType.AddMissileStorm, _missileStorms));

                    InterSceneContext.Instance.Set("ASC_CREDITS", _credits);
                    InterSceneContext.Instance.Set("ASC_CREDITS_TRANSACTION", WalletManager.Instance.QueueTransaction(WalletManager.TransactionCmdType.AddCredits, _credits));

                    // This is the value that Start reads as AscensionSector after the switch.
                    GameContext.Instance.SetAscensionSector(_startSector);

                    // Both saves are requested after all reset steps and before the lifecycle
                    // switch.
                    SaveGameManager.Instance.NotifyPrioritySave();
                    MicroFireSavegameService.Instance.NotifyPriotiyPush();

                    Lifecycle.Instance.switchState(Lifecycle.LifecycleState.DimensionJump);
                });
            });
        }
    }
}
