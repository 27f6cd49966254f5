using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.config;

namespace aldetor
{
    /// <summary>
    /// Handles the config of level backgrounds that can be set depending on the sector.
    /// </summary>
    public class LevelBackgroundConfigManager
    {
        private static LevelBackgroundConfigManager instance;
        private LevelBackgroundConfig[] backgroundConfigs;
        
        /// <summary>
        /// Configs are loaded once, on first use of Instance.
        /// </summary>
        private LevelBackgroundConfigManager()
        {
            backgroundConfigs = Resources.LoadAll<LevelBackgroundConfig>("Config");
        }
        /// <summary>
        /// Singleton access.
        /// </summary>
        public static LevelBackgroundConfigManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LevelBackgroundConfigManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Returns the config that corresponds to the game object name.
        /// </summary>
        /// <param name="_name">Name of the game object.</param>
        /// <returns>Background configuration that is referenced by the name.</returns>
        public LevelBackgroundConfig GetByName(String _name)
        {
            // Compares against each loaded config's own name. The first match wins, and null is
            // returned if none matches.
            for (int i = 0; i < backgroundConfigs.Length; i++)
            {
                if (backgroundConfigs[i].name == _name)
                {
                    return backgroundConfigs[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns all backgrounds that are associated with a given sector.
        /// </summary>
        /// <param name="_sector">Sector number.</param>
        /// <returns>All backgrounds of the given sector.</returns>
        public List<LevelBackgroundConfig> GetBySector(int _sector)
        {
            // A new list is built on every call, so callers may modify it. The list is empty when
            // no config covers the sector.
            List<LevelBackgroundConfig> result = new List<LevelBackgroundConfig>();
            for (int i = 0; i < backgroundConfigs.Length; i++)
            {
                if (backgroundConfigs[i].Sectors.ContainsSector(_sector))
                {
                    result.Add(backgroundConfigs[i]);
                }
            }
            return result;
        }
    }
}
