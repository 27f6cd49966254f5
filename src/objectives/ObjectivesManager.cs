/*
 * Fills a list of active objectives to three slots, counts progress from game events and pays
 * diamond rewards, keeping its state through the save-game manager. The lazily created singleton
 * loads every ObjectiveConfig, restores the saved state and registers a suspend callback that
 * saves. RegisterToGameEvents wires the kill, sector, boss, upgrade, ability and credit events to
 * handlers that, while active, increment the matching ObjectiveState entries. Claiming a reward
 * swaps in a newly drawn objective in the same slot and saves. SaveData_v01 to v04 form a version
 * chain, and ObjectiveState wraps the stored data with a config looked up on demand.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using aldetor.savegame;

namespace aldetor.objectives
{
    public class ObjectivesManager : ISaveGameDataManager
    {
        private static ObjectivesManager instance;
        private ObjectiveConfig[] objectives;
        /// <summary>
        /// A slot holds null when no objective could be drawn. The event and save loops check for
        /// null, and a null slot still counts toward the three.
        /// </summary>
        public List<ObjectiveState> activeObjectives = new List<ObjectiveState>();
        private bool active;
        private int objectiveLevel = 1;
        private int completedObjectives = 0;

        private ObjectivesManager()
        {
            // restoreState uses this array to drop saved objectives that have no config, so the
            // array must be loaded first.
            objectives = UnityEngine.Resources.LoadAll<ObjectiveConfig>("Config");

            restoreState();
            SaveGameManager.Instance.AddSuspendCallback(saveState);
        }

        SaveGameDataV3 getSaveGame()
        {
            SaveData_v04 saveData = new SaveData_v04();
            saveData.Active = active;
            saveData.CompletedObjectives = completedObjectives;
            saveData.ActiveObjectivesData = new List<ObjectiveStateData_v02>();
            for (int i=0; i < activeObjectives.Count; i++)
            {
                // Null slots are not saved. After a restore the list can therefore be shorter, and
                // Activate or GetStatusForObjective fills it up again.
                if (activeObjectives[i] != null)
                    saveData.ActiveObjectivesData.Add(activeObjectives[i].Data);
            }
            return saveData;
        }

        void saveState()
        {
            SaveGameDataV3 data = getSaveGame();
            SaveGameManager.Instance.StoreSaveGame(this, data, GameContext.Instance.Playtime);
        }
        public static SaveData_v04 ConvertSaveGame(object _obj)
        {
            return SaveData_v04.Convert(_obj);
        }
        
        /// <summary>
        /// Reads whichever version is stored and converts it to SaveData_v04, then walks the list
        /// backwards so that RemoveAt skips no entry. Objectives whose id matches no loaded config
        /// are dropped.
        /// </summary>
        void restoreState()
        {
            SaveGameDataV3 obj = SaveGameManager.Instance.GetState(this);
            SaveData_v04 data = ConvertSaveGame(obj);
            active = data.Active;
            completedObjectives = data.CompletedObjectives;

            activeObjectives = new List<ObjectiveState>();
            for (int i=0; i < data.ActiveObjectivesData.Count; i++)
            {
                activeObjectives.Add(new ObjectiveState(data.ActiveObjectivesData[i]));
            }
            for (int i = activeObjectives.Count - 1; i >= 0; i--)
            {
                ObjectiveState activeObjective = activeObjectives[i];
                bool remove = true;
                for (int j = 0; j < objectives.Length; j++)
                {
                    if (activeObjective.Data.ObjectiveId == objectives[j].Id)
                    {
                        remove = false;
                        break;
                    }
                }
                if (remove)
                    activeObjectives.RemoveAt(i);
            }
        }

        public bool supportsRefresh()
        {
            return true;
        }
        
        /// <summary>
        /// Rebuilds the list with new ObjectiveState instances. Progress not yet saved is replaced,
        /// and listeners on the old instances get no further events.
        /// </summary>
        public void RefreshData()
        {
            restoreState();
        }

        public void SaveData()
        {
            saveState();
        }

        public static ObjectivesManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ObjectivesManager();
                }
                return instance;
            }
        }
        public bool IsActive
        {
            get { return active; }
        }

        public int CompletedObjectives
        {
            get { return completedObjectives; }
        }
        
        /// <summary>
        /// Each handler is removed before it is added, so calling this more than once still leaves
        /// a single subscription per event.
        /// </summary>
        public void RegisterToGameEvents()
        {
            GameProgressManager.Instance.EnemyKilled -= onEnemyKilled;
            GameProgressManager.Instance.SectorChanged -= onSectorChanged;
            CommandGroupManager.Instance.BossGroupCompleted -= onBossGroupCompleted;
            ShipManager.Instance.ShipPropertyUpgraded -= onShipPropertyUpgraded;
            AbilityManager.Instance.AbilityUsed -= onAbilityUsed;
            WalletManager.Instance.CreditsIncreased -= onCreditsIncreased;

            GameProgressManager.Instance.EnemyKilled += onEnemyKilled;
            GameProgressManager.Instance.SectorChanged += onSectorChanged;
            CommandGroupManager.Instance.BossGroupCompleted += onBossGroupCompleted;
            ShipManager.Instance.ShipPropertyUpgraded += onShipPropertyUpgraded;
            AbilityManager.Instance.AbilityUsed += onAbilityUsed;
            WalletManager.Instance.CreditsIncreased += onCreditsIncreased;
        }

        /// <summary>
        /// Credit objectives grow by the amount received; the other handlers add 1 per event.
        /// </summary>
        void onCreditsIncreased(double _amount)
        {
            if (!active)
            {
                return;
            }
            for (int i = 0; i < activeObjectives.Count; i++)
            {
                ObjectiveState objective = activeObjectives[i];
                if (objective != null && objective.Type == ObjectiveConfig.ObjectiveType.CollectCredits)
                {
                    objective.Increment(_amount);
                }
            }
        }

        /// <summary>
        /// Pairs each objective type with one ability type; any other combination returns false.
        /// </summary>
        bool matchObjectiveToAbility(ObjectiveConfig.ObjectiveType _type, ShipAbilityType _abilityType)
        {
            if (_type == ObjectiveConfig.ObjectiveType.UseScreenBomb && _abilityType == ShipAbilityType.Bomb_Bomb)
            {
                return true;
            }
            else if (_type == ObjectiveConfig.ObjectiveType.UseAbsorb && _abilityType == ShipAbilityType.Shield_Absorb)
            {
                return true;
            }
            else if (_type == ObjectiveConfig.ObjectiveType.UseBurst && _abilityType == ShipAbilityType.Bomb_Burst)
            {
                return true;
            }
            else if (_type == ObjectiveConfig.ObjectiveType.UseDeflect && _abilityType == ShipAbilityType.Shield_Deflect)
            {
                return true;
            }
            else if (_type == ObjectiveConfig.ObjectiveType.UseGatling && _abilityType == ShipAbilityType.Laser_Gatling)
            {
                return true;
            }
            else if (_type == ObjectiveConfig.ObjectiveType.UseIonStorm && _abilityType == ShipAbilityType.Laser_IonStorm)
            {
                return true;
            }
            else if (_type == ObjectiveConfig.ObjectiveType.UseLaserBeam && _abilityType == ShipAbilityType.Laser_Beam)
            {
                return true;
            }

            return false;
        }
        
        void onAbilityUsed(ShipAbilityType _shipAbilityType)
        {
            if (!active)
            {
                return;
            }
            for (int i = 0; i < activeObjectives.Count; i++)
            {
                ObjectiveState objective = activeObjectives[i];
                if (objective != null && matchObjectiveToAbility(objective.Type, _shipAbilityType))
                {
                    objective.Increment(1);
                }
            }
        }
        
        bool matchObjectiveToShipProperty(ObjectiveConfig.ObjectiveType _type, ShipPropertyType _propertyType)
        {
            if (_type == ObjectiveConfig.ObjectiveType.UpgradeShiled && _propertyType == ShipPropertyType.Hull)
            {
                return true;
            }
            else if (_type == ObjectiveConfig.ObjectiveType.UpgradeMachinegun && _propertyType == ShipPropertyType.MachineGun)
            {
                return true;
            }
            else if (_type == ObjectiveConfig.ObjectiveType.UpgradeMissile && _propertyType == ShipPropertyType.Missile)
            {
                return true;
            }
            else if (_type == ObjectiveConfig.ObjectiveType.UpgradeAbility && _propertyType == ShipPropertyType.Abilities)
            {
                return true;
            }
            return false;
        }

        void onShipPropertyUpgraded(ShipPropertyType _shipPropertyType)
        {
            if (!active)
            {
                return;
            }
            for (int i = 0; i < activeObjectives.Count; i++)
            {
                ObjectiveState objective = activeObjectives[i];
                if (objective != null && matchObjectiveToShipProperty(objective.Type, _shipPropertyType))
                {
                    objective.Increment(1);
                }
            }
        }

        void onBossGroupCompleted(bool _success)
        {
            if (!active || !_success)
            {
                return;
            }
            for (int i = 0; i < activeObjectives.Count; i++)
            {
                ObjectiveState objective = activeObjectives[i];
                if (objective != null && objective.Type == ObjectiveConfig.ObjectiveType.DefeatBosses)
                {
                    objective.Increment(1);
                }
            }
        }
        
        void onSectorChanged()
        {
            if (!active)
            {
                return;
            }
            for (int i = 0; i < activeObjectives.Count; i++)
            {
                ObjectiveState objective = activeObjectives[i];
                if (objective != null && objective.Type == ObjectiveConfig.ObjectiveType.CompleteSectors)
                {
                    objective.Increment(1);
                }
            }
        }

        /// <summary>
        /// Because fillObjectives appends even a null draw, this loop ends after at most three
        /// appends.
        /// </summary>
        public void Activate()
        {
            active = true;
            while (activeObjectives.Count < 3)
                fillObjectives();
            saveState();
        }
        
        void onEnemyKilled()
        {
            if (!active)
            {
                return;
            }
            
            for (int i = 0; i < activeObjectives.Count; i++)
            {
                ObjectiveState objective = activeObjectives[i];
                if (objective != null && objective.Type == ObjectiveConfig.ObjectiveType.DefeatEnemies)
                {
                    objective.Increment(1);
                }
            }
        }

        /// <summary>
        /// _id is a slot index, not a config id. The slots are filled to three first, so indexes 0
        /// to 2 exist but may hold null, and any higher index returns null.
        /// </summary>
        public ObjectiveState GetStatusForObjective(int _id)
        {
            while(activeObjectives.Count < 3)
                fillObjectives();
            if (_id < activeObjectives.Count)
            {
                return activeObjectives[_id];
            }
            return null;
        }

        public ObjectiveConfig GetConfigById(string _id)
        {
            for (int i = 0; i < objectives.Length; i++)
            {
                if (objectives[i].Id == _id)
                {
                    return objectives[i];
                }
            }
            return null;
        }

        public void TakeObjectiveReward(ObjectiveState _status)
        {
            // A state not in the list (IndexOf gives -1) is ignored.
            int objectiveIndex = activeObjectives.IndexOf(_status);
            if (objectiveIndex >= 0)
            {
                completedObjectives++;

                //Reward
                double reward = _status.Rewards;
                WalletManager.Instance.AddDiamonds(reward, true);
                aldetor.tracking.TrackingUtility.TrackCurrencyGiven("Objective", "Diamonds", (float)reward);
                
                // The old entry is removed before the draw, so its type can be drawn again while
                // the other slots' types are excluded. The new entry, possibly null, is inserted
                // at the same index, so slot positions do not shift.
                activeObjectives.RemoveAt(objectiveIndex);
                ObjectiveState state = generateNextObjective();
                activeObjectives.Insert(objectiveIndex, state);
                _status.NotifyRewardTaken();
                saveState();
            }
        }

        /// <summary>
        /// Returns the completion of the first slot with this type. Draws keep types distinct, so
        /// more than one match can only come from restored data.
        /// </summary>
        public bool IsObjectiveCompleted(ObjectiveConfig.ObjectiveType _type)
        {
            for(int i=0; i < activeObjectives.Count; i++)
            {
                if(activeObjectives[i] != null && activeObjectives[i].Type == _type)
                {
                    return activeObjectives[i].IsCompleted;
                }
            }
            return false;
        }

        /// <summary>
        /// Initial and current values both start from the config's current value, so an incremental
        /// objective counts up from the moment it is drawn.
        /// </summary>
        ObjectiveState createObjective(ObjectiveConfig _config)
        {
            return new ObjectiveState(new ObjectiveStateData_v02()
            {
                ObjectiveId = _config.Id,
                InitialValue = _config.GetCurrentValue(),
                CurrentValue = _config.GetCurrentValue(),
                NeededValue = _config.GetNeededValue()
            });
        }
        
        /// <summary>
        /// Draws uniformly from configs whose type is in no slot and whose conditions evaluate true
        /// for a null argument. Returns null when none qualify, for example when every config's
        /// type is already in use.
        /// </summary>
        ObjectiveState generateNextObjective()
        {
            HashSet<ObjectiveConfig.ObjectiveType> existing = new HashSet<ObjectiveConfig.ObjectiveType>();
            for (int i = 0; i < activeObjectives.Count; i++)
            {
                if (activeObjectives[i] != null)
                    existing.Add(activeObjectives[i].Type);
            }
            List<ObjectiveConfig> list = new List<ObjectiveConfig>();
            for (int i = 0; i < objectives.Length; i++)
            {
                ObjectiveConfig objective = objectives[i];
                if (!existing.Contains(objective.Type) && objective.Conditions.Evaluate(null))
                {
                    list.Add(objective);
                }
            }
            
            if (list.Count > 0)
            {
                ObjectiveConfig objective = list[UnityEngine.Random.Range(0, list.Count)];
                return createObjective(objective);
            }

            return null;
        }

        void fillObjectives()
        {
            ObjectiveState objective = generateNextObjective();
            activeObjectives.Add(objective);
        }

        /// <summary>
        /// Clears only the slots; the active flag and the completed count stay, and nothing is
        /// saved.
        /// </summary>
        public void Reset()
        {
            activeObjectives.Clear();
        }
    }

    [
        System.Serializable
    ]
    public class SaveData_v01 : ISaveGameData
    {
        public SaveData_v01()
        {
            
        }

        public override int Version
        {
            get { return 1; }
        }

        public bool Active;
        public int Level;
        public int CompletedObjectives;
        /// <summary>
        /// Version 1 stored ObjectiveState objects; the later versions store ObjectiveStateData_v02
        /// records.
        /// </summary>
        public List<ObjectiveState> ActiveObjectives = new List<ObjectiveState>();

        public static SaveData_v01 Convert(object _obj)
        {
            // Passes no older converter, since version 1 is the end of the chain.
            return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
        }
    }

    [
        System.Serializable
    ]
    public class SaveData_v02 : ISaveGameData
    {
        public SaveData_v02()
        {
            
        }

        public override int Version
        {
            get { return 2; }
        }

        public bool Active;
        public int CompletedObjectives;
        public List<ObjectiveStateData_v02> ActiveObjectivesData = new List<ObjectiveStateData_v02>();

        public static SaveData_v02 Convert(object _obj)
        {
            return SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);
        }
    }

    [
        System.Serializable
    ]
    public class SaveData_v03 : ISaveGameDataV2
    {
        public SaveData_v03()
        {
            
        }

        public override int Version
        {
            get { return 3; }
        }

        public bool Active;
        public int CompletedObjectives;
        public List<ObjectiveStateData_v02> ActiveObjectivesData = new List<ObjectiveStateData_v02>();

        public static SaveData_v03 Convert(object _obj)
        {
            return SaveGameUtil.ConvertSaveGame<SaveData_v03>(_obj, SaveData_v02.Convert);
        }
    }
    [
        System.Serializable
    ]
    public class SaveData_v04 : SaveGameDataV3
    {
        public SaveData_v04()
        {
            
        }

        public override int Version
        {
            get { return 4; }
        }

        public bool Active;
        public int CompletedObjectives;
        public List<ObjectiveStateData_v02> ActiveObjectivesData = new List<ObjectiveStateData_v02>();

        public static SaveData_v04 Convert(object _obj)
        {
            // Passes SaveData_v03.Convert as the converter for older data, which in turn passes
            // v02, and v02 passes v01.
            return SaveGameUtil.ConvertSaveGame<SaveData_v04>(_obj, SaveData_v03.Convert);
        }
    }
    
    [System.Serializable]
    public class ObjectiveStateData_v02
    {
        /// <summary>
        /// Stored progress for one slot; ObjectiveId links it back to its ObjectiveConfig.
        /// </summary>
        public double InitialValue;
        public double CurrentValue;
        public double NeededValue;
        public string ObjectiveId;
    }

    public class ObjectiveState
    {
        ObjectiveStateData_v02 data;
        
        ObjectiveConfig config;

        public event Action ValuesUpdated;
        public event Action RewardTaken;

        public ObjectiveState(ObjectiveStateData_v02 _data)
        {
            data = _data;
        }
        
        public ObjectiveStateData_v02 Data { get { return data; } }

        /// <summary>
        /// Incremental objectives report the stored counter; the others read the live value from
        /// their config on every call.
        /// </summary>
        public double CurrentValue
        {
            get
            {
                if(Config.IsIncremental)
                {
                    return data.CurrentValue;
                }
                
                return Config.GetCurrentValue();
            }
        }
        
        public double NeededValue { get { return data.NeededValue; } }

        /// <summary>
        /// The getter lowers the stored initial value whenever the current value is below it. With
        /// initial 50 and current 30 it stores and returns 30, so current minus initial is not
        /// negative when read.
        /// </summary>
        public double InitialValue
        {
            get
            {
                if(CurrentValue < data.InitialValue)
                {
                    data.InitialValue = CurrentValue;
                }
                return data.InitialValue;
            }
        }

        /// <summary>
        /// Looked up by id on first use. If no config matches, the field stays null and the lookup
        /// runs again on the next access.
        /// </summary>
        public ObjectiveConfig Config
        {
            get
            {
                if (config == null)
                {
                    config = ObjectivesManager.Instance.GetConfigById(data.ObjectiveId);
                }

                return config;
            }
        }
        
        /// <summary>
        /// A non-incremental objective ignores the value but still raises ValuesUpdated, so
        /// listeners read the live value again.
        /// </summary>
        public void Increment(double _val)
        {
            if (Config.IsIncremental)
            {
                data.CurrentValue += _val;
            }
            
            if(ValuesUpdated != null)
            {
                ValuesUpdated();
            }
        }

        public void NotifyRewardTaken()
        {
            if(RewardTaken != null)
            {
                RewardTaken();
            }
        }

        public ObjectiveConfig.ObjectiveType Type { get { return Config.Type; } }

        /// <summary>
        /// Uses &gt;=, so a current value of 100 with 100 needed counts as complete.
        /// </summary>
        public bool IsCompleted
        {
            get
            {
                return CurrentValue >= NeededValue;
            }
        }

        public double Rewards { get { return Config.Diamonds; } }
    }
}
