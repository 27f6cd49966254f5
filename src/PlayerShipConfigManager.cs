/*
 * Lazily loads ship property and ability configs from the Config resources folder and serves them
 * by type. Properties may have several configs per type, and the lookup returns the first whose
 * conditions hold, falling back to a default one; abilities keep one config per type.
 */
using System.Collections.Generic;
using aldetor.config;
using UnityEngine;

namespace aldetor
{
    /// <summary>
    /// Handles configs for player ship modification, e.g. base stats and custom actions.
    /// </summary>
    public class PlayerShipConfigManager
    {
        private static PlayerShipConfigManager instance;
        /// <summary>
        /// Several configs per type are kept in load order, which decides their priority in the
        /// lookup.
        /// </summary>
        private Dictionary<ShipPropertyType, List<PlayerShipPropertyConfig>> properties = new Dictionary<ShipPropertyType, List<PlayerShipPropertyConfig>>();
        private Dictionary<ShipAbilityType, PlayerShipAbilityConfig> abilities = new Dictionary<ShipAbilityType, PlayerShipAbilityConfig>();

        private PlayerShipConfigManager()
        {
            PlayerShipPropertyConfig[] propertyConfigs = Resources.LoadAll<PlayerShipPropertyConfig>("Config");
            for (int i = 0; i < propertyConfigs.Length; i++)
            {
                if (!properties.ContainsKey(propertyConfigs[i].Type))
                {
                    properties.Add(propertyConfigs[i].Type, new List<PlayerShipPropertyConfig>());
                }
                properties[propertyConfigs[i].Type].Add(propertyConfigs[i]);
            }

            PlayerShipAbilityConfig[] abilityConfigs = Resources.LoadAll<PlayerShipAbilityConfig>("Config");
            for (int i = 0; i < abilityConfigs.Length; i++)
            {
                // Add throws ArgumentException on a duplicate ability type.
                abilities.Add(abilityConfigs[i].Type, abilityConfigs[i]);
            }
        }

        /// <summary>
        /// Singleton access.
        /// </summary>
        public static PlayerShipConfigManager Instance
        { 
            get 
            {
                if (instance == null)
                {
                    instance = new PlayerShipConfigManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Returns the player ship base stat specified by its type.
        /// </summary>
        /// <param name="_type">Stat type.</param>
        /// <returns>Stat config.</returns>
        public PlayerShipPropertyConfig GetPropertyConfigByType(ShipPropertyType _type)
        {
            if (properties.ContainsKey(_type))
            {
                List<PlayerShipPropertyConfig> allConfigs = properties[_type];
                PlayerShipPropertyConfig defaultConfig = null;
                for (int i = 0; i < allConfigs.Count; i++)
                {
                    PlayerShipPropertyConfig config = allConfigs[i];
                    // Overwritten by each Default entry passed, so when no conditions match the
                    // last Default in load order wins, or null if there is none.
                    if (config.Default)
                    {
                        defaultConfig = config;
                    }
                    // Conditions are evaluated with a null argument and the first that passes
                    // returns at once; [A default false, B true] returns B, while [A default
                    // false, C default false] returns C.
                    if (config.Conditions.Evaluate(null))
                    {
                        return config;
                    }
                }
                return defaultConfig;
            }
            // Null for a type with no loaded configs.
            return null;
        }

        /// <summary>
        /// Returns config for a ability and features.
        /// </summary>
        /// <param name="_type">Ability type.</param>
        /// <returns>Ability config.</returns>
        public PlayerShipAbilityConfig GetAbilityConfigByType(ShipAbilityType _type)
        {
            if (abilities.ContainsKey(_type))
            {
                return abilities[_type];
            }
            // Null for an ability type with no loaded config.
            return null;
        }
    }
}
