/*
 * Lazily loads every ItemConfig asset from the Config resources folder on first access and serves
 * them by item type.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using aldetor.items;
using UnityEngine;

namespace aldetor
{
    /// <summary>
    /// Handles item configs.
    /// </summary>
    public class ItemManager
    {
        private static ItemManager instance;
        private Dictionary<ItemType, ItemConfig> itemConfigs = new Dictionary<ItemType, ItemConfig>();

        private ItemManager()
        {
            ItemConfig[] allConfigs = Resources.LoadAll<ItemConfig>("Config");
            for (int i = 0; i < allConfigs.Length; i++)
            {
                // Dictionary.Add throws ArgumentException if two assets share a Type, so each type
                // must appear once.
                itemConfigs.Add(allConfigs[i].Type, allConfigs[i]);
            }
        }

        /// <summary>
        /// Singletonaccess.
        /// </summary>
        public static ItemManager Instance
        { 
            get 
            {
                if (instance == null)
                {
                    instance = new ItemManager();
                }
                return instance;
            }
        }

        public ItemConfig GetConfigByType(ItemType _type)
        {
            // Returns null for a type with no loaded config.
            if (itemConfigs.ContainsKey(_type))
            {
                return itemConfigs[_type];
            }
            return null;
        }
    }
}
