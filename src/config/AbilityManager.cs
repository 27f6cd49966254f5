/*
 * Tracks runtime state for player ship abilities loaded from Resources/Config. UseAbility takes a
 * pooled ability object, configures it and marks the ability Active, and the ability's completion
 * callback moves it to Cooldown. Update, registered with TimeManager's delta-time callbacks,
 * counts cooldowns down and returns them to Available. Each state change recomputes a shared
 * shield flag read by IsAbilityBlocked and raises AbilityStateChanged. Slot assignments live in
 * ShipManager, and AssignAbility writes there by explicit slot or into the first free one of slots
 * 0–2.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.config
{
    public class AbilityManager
    {
        private static AbilityManager instance;
        private readonly PlayerShipAbilityConfig[] abilities;
        /// <summary>
        /// True while any Shield-category ability is Active; recomputed by setAbilityState and
        /// cleared by ResetAbilities.
        /// </summary>
        private bool shieldActive;
        /// <summary>
        /// Keyed by config Id. An ability without an entry counts as Available, and entries are
        /// removed only by ResetAbilities.
        /// </summary>
        private readonly Dictionary<string, AbilityStateData> abilityStates = new Dictionary<string, AbilityStateData>();

        /////////////////////////////////////////////////
        // Constructor

        private AbilityManager()
        {
            abilities = Resources.LoadAll<PlayerShipAbilityConfig>("Config");
            TimeManager.Instance.AddDeltaTimeCallback(Update);
        }

        /////////////////////////////////////////////////

        public static AbilityManager Instance
        {
            get
            {
                if (AbilityManager.instance == null)
                {
                    AbilityManager.instance = new AbilityManager();
                }

                return AbilityManager.instance;
            }
        }

        /// <summary>
        /// Returns the first config whose Id matches, or null when none matches or nothing was
        /// loaded.
        /// </summary>
        public PlayerShipAbilityConfig GetById(string _id)
        {
            if (abilities != null)
            {
                for (int i = 0; i < abilities.Length; ++i)
                {
                    if (abilities[i].Id == _id)
                    {
                        return abilities[i];
                    }
                }
            }

            return null;
        }

        /////////////////////////////////////////////////
        // Events

        public event Action<ShipAbilityType> AbilityUsed;
        /// <summary>
        /// Raised with the slot index and the config, which is null when a slot was cleared.
        /// </summary>
        public event Action<int, PlayerShipAbilityConfig> AbilityAssigned;
        public event Action<PlayerShipAbilityConfig, AbilityState> AbilityStateChanged;
        public event Action Reset;

        /////////////////////////////////////////////////

        public PlayerShipAbilityConfig GetAbilityInSlot(int _slot)
        {
            // A slot missing from ShipManager's map yields null.
            Dictionary<int, string> assigned = ShipManager.Instance.AssignedAbilities;
            if (assigned.ContainsKey(_slot))
            {
                string id = assigned[_slot];
                return GetById(id);
            }

            return null;
        }

        /// <summary>
        /// Does nothing for a null config or one without an Ability prefab. Otherwise it counts the
        /// use, then scales the pooled instance by the ship's Abilities property value and gives it
        /// boosted crit stats before it is activated.
        /// </summary>
        public void UseAbility(PlayerShipAbilityConfig _playerShipAbilityConfig)
        {
            if (_playerShipAbilityConfig != null && _playerShipAbilityConfig.Ability != null)
            {
                statistics.SectorStatistics.Instance.CountAbilityUsage(_playerShipAbilityConfig.name);

                GameObject obj = PooledObjectManager.Instance.GetObject(_playerShipAbilityConfig.Ability);
                IAbility ability = obj.GetComponent<IAbility>();
                double level = ShipManager.Instance.GetShipPropertyValue(ShipPropertyType.Abilities);
                ability.SetAbilityValue(level);

                double critChance = BoostHelper.CalculateBoostedValue(ability.GetDefaultCritChance(), BoostQueryType.CritChance);
                double critFactor = BoostHelper.CalculateBoostedValue(ability.GetDefaultCritFactor(), BoostQueryType.CritFactor);
                ability.SetCritStats(critChance, critFactor);

                // Set Ability in Active State
                setAbilityState(_playerShipAbilityConfig, AbilityState.Active);
                // Active is set before Activate, so a completion callback fired synchronously
                // inside Activate still leaves the ability in Cooldown instead of being
                // overwritten.
                ability.Activate(() => {
                    // Ability is done, activated and Cooldown started!
                    setAbilityState(_playerShipAbilityConfig, AbilityState.Cooldown);
                });

                if (AbilityUsed != null)
                {
                    AbilityUsed(_playerShipAbilityConfig.Type);
                }
            }
        }

        /// <summary>
        /// All abilities become Available with no cooldown. Only Reset is raised, not one
        /// AbilityStateChanged per ability.
        /// </summary>
        public void ResetAbilities()
        {
            abilityStates.Clear();
            shieldActive = false;

            if (Reset != null)
            {
                Reset();
            }
        }

        /// <summary>
        /// Ends every running cooldown at once and notifies each changed ability. Active abilities
        /// are untouched, so the shield flag needs no update.
        /// </summary>
        public void ResetCooldowns()
        {
            foreach (AbilityStateData data in abilityStates.Values)
            {
                if (data.State == AbilityState.Cooldown)
                {
                    data.State = AbilityState.Available;
                    data.RemainingCooldown = 0.0f;
                    NotifyAbilityStateChanged(GetById(data.Ability.Id), data.State);
                }
            }
        }

        /////////////////////////////////////////////////
        
        public class AbilityStateData{
            public PlayerShipAbilityConfig Ability;
            public AbilityState State;
            /// <summary>
            /// Reduced by each delta passed to Update and clamped to 0 when the cooldown ends.
            /// </summary>
            public float RemainingCooldown;
        }

        /// <summary>
        /// Creates the entry on first use and sets the state. On Cooldown it restarts the countdown
        /// from the config's full Cooldown. It then rescans every entry for an Active Shield
        /// ability and raises the event only after the stored state is consistent.
        /// </summary>
        private void setAbilityState(PlayerShipAbilityConfig _ability, AbilityState _state)
        {
            // Create new Ability State and add it if it does not exist!

            if (!abilityStates.ContainsKey(_ability.Id))
            {
                AbilityStateData abilityData = new AbilityStateData();
                abilityData.Ability = _ability;
                abilityStates.Add(_ability.Id, abilityData);
            }

            // Update State

            abilityStates[_ability.Id].State = _state;

            if (_state == AbilityState.Cooldown)
            {
                abilityStates[_ability.Id].RemainingCooldown = _ability.Cooldown;
            }

            // Check for shield!

            shieldActive = false;
            foreach (AbilityStateData data in abilityStates.Values)
            {
                if (data.Ability.Category == AbilityCategory.Shield && data.State == AbilityState.Active)
                {
                    shieldActive = true;
                }
            }

            NotifyAbilityStateChanged(_ability, _state);
        }

        /// <summary>
        /// False only when an entry exists and is Active or in Cooldown. A null config or an unseen
        /// ability returns true.
        /// </summary>
        public bool IsAssignable(PlayerShipAbilityConfig _ability)
        {
            if (_ability != null && abilityStates.ContainsKey(_ability.Id))
            {
                return (abilityStates[_ability.Id].State == AbilityState.Available);
            }

            return true;
        }

        public AbilityState GetState(PlayerShipAbilityConfig _ability)
        {
            if (_ability != null && abilityStates.ContainsKey(_ability.Id))
            {
                return abilityStates[_ability.Id].State;
            }

            return AbilityState.Available;
        }

        public float GetRemainingCooldown(PlayerShipAbilityConfig _ability)
        {
            if (abilityStates.ContainsKey(_ability.Id))
            {
                return abilityStates[_ability.Id].RemainingCooldown;
            }

            return 0.0f;
        }

        /// <summary>
        /// Returns the first ability whose UnlockSector equals _sector, or null.
        /// </summary>
        public PlayerShipAbilityConfig GetAbilityUnlock(int _sector)
        {
            for(int i = 0; i < abilities.Length; i++)
            {
                if(abilities[i].UnlockSector == _sector)
                {
                    return abilities[i];
                }
            }
            return null;
        }

        /////////////////////////////////////////////////

        private void Update(float _dt)
        {
            // Example: RemainingCooldown 0.05 and _dt 0.1 give -0.05, so the ability becomes
            // Available with the countdown set to 0 and a notification.
            foreach (AbilityStateData data in abilityStates.Values)
            {
                if (data.State == AbilityState.Cooldown)
                {
                    data.RemainingCooldown -= _dt;
                    if (data.RemainingCooldown <= 0)
                    {
                        data.State = AbilityState.Available;
                        data.RemainingCooldown = 0;
                        NotifyAbilityStateChanged(GetById(data.Ability.Id), data.State);
                    }
                }
            }
        }

        /// <summary>
        /// A Shield ability is blocked while any Shield ability is Active, itself included. Other
        /// categories and null are never blocked.
        /// </summary>
        public bool IsAbilityBlocked(PlayerShipAbilityConfig _ability)
        {
            if (_ability != null)
            {
                if (_ability.Category == AbilityCategory.Shield && shieldActive)
                {
                    return true;
                }
            }

            return false;
        }

        private void NotifyAbilityStateChanged(PlayerShipAbilityConfig _ability, AbilityState _state)
        {
            if (AbilityStateChanged != null)
            {
                AbilityStateChanged(_ability, _state);
            }
        }

        /// <summary>
        /// A null config stores a null id, which clears the slot and lets the other overload reuse
        /// it. Passing false for _withEvent updates ShipManager without raising AbilityAssigned.
        /// </summary>
        public void AssignAbility(int _slot, PlayerShipAbilityConfig _abilityConfig, bool _withEvent = true)
        {
            // Save in ShipManager
            string id = null;
            if (_abilityConfig != null)
            {
                id = _abilityConfig.Id;
            }
            ShipManager.Instance.SetAssignedAbility(_slot, id);

            // Notify Event
            if (_withEvent && AbilityAssigned != null)
            {
                AbilityAssigned(_slot, _abilityConfig);
            }
        }

        /// <summary>
        /// Picks the lowest of slots 0–2 that is absent or holds null. Example: slots 0 and 1 are
        /// taken and slot 2 is absent, so slot 2 is used. When all three are taken, nothing is
        /// stored and no event fires.
        /// </summary>
        public void AssignAbility(PlayerShipAbilityConfig _abilityConfig, bool _withEvent = true)
        {
            Dictionary<int, string> assignedAbilities = ShipManager.Instance.AssignedAbilities;
            int slot = -1;

            for (int i = 0; i < 3; ++i)
            {
                if (!assignedAbilities.ContainsKey(i) || assignedAbilities[i] == null)
                {
                    slot = i;
                    break;
                }
            }

            if (slot >= 0)
            {
                AssignAbility(slot, _abilityConfig, _withEvent);
            }
        }
    }
}
