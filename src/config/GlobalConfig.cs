/*
 * Holds the project-wide settings asset, which groups serializable sections for the changelog
 * popup, DDrive, the daily raffle unlock and ship fragments, plus a fog section used by level
 * backgrounds. GlobalConfig.Instance lazily loads and caches a GlobalConfig from Resources/Config,
 * and DoSanityCheck verifies that exactly one exists anywhere in Resources. ShipFragmentConfig
 * maps each ShipPartRarity to its drop sector, probability, color and localized name through
 * parallel per-rarity fields.
 */
using UnityEngine;
using aldetor.debug;

namespace aldetor.config
{
    [System.Serializable]
    public class FogConfig
    {
        public bool Enabled;
        public Color Color;
        public FogMode Mode;
        public float Density;
        public float Start;
        public float End;
    }

    [System.Serializable]
    public class DDriveConfig
    {
        public int UnlockSector;
        public int PremiumUnlockSector;
        public double PremiumSectorFactor;
        public double PremiumCost;
    }

    [System.Serializable]
    public class ChangelogConfig
    {
		public ui.IScreen Popup;
    }

    [System.Serializable]
    public class DailyRaffleGlobalConfig
    {
        public int UnlockSector;
    }
       
    [System.Serializable]
    public class ShipFragmentConfig
    {
        public int UnlockSector;

        [Header("Drop")]
        public int CommonDropSector;
        public int AdvancedDropSector;
        public int RareDropSector;
        public int EliteDropSector;
        public int UniqueDropSector;

        [Header("Probability")]        
        public float CommonProbability;
        public float AdvancedProbability;
        public float RareProbability;
        public float EliteProbability;
        public float UniqueProbability;

        [Header("Colors")]
        public Color CommonColor;
        public Color AdvancedColor;
        public Color RareColor;
        public Color EliteColor;
        public Color UniqueColor;

        [Header("Names")]
        public LocalizableTextProperty CommonName;
        public LocalizableTextProperty AdvancedName;
        public LocalizableTextProperty RareName;
        public LocalizableTextProperty EliteName;
        public LocalizableTextProperty UniqueName;

        [Header("Tutorial Drop")]
        public System.Collections.Generic.List<config.ShipPartConfig> FragmentDropOrder = new System.Collections.Generic.List<ShipPartConfig>();

        /// <summary>
        /// Chained comparisons map each of the five rarities to its own field, and any other value
        /// falls back to the Unique field. GetProbability and GetColor follow the same pattern.
        /// </summary>
        public int GetDropSector(ShipPartRarity _rarity)
        {
            if(_rarity == ShipPartRarity.Common)
            {
                return CommonDropSector;
            }
            else if(_rarity == ShipPartRarity.Advanced)
            {
                return AdvancedDropSector;
            }
            else if(_rarity == ShipPartRarity.Rare)
            {
                return RareDropSector;
            }
            else if(_rarity == ShipPartRarity.Elite)
            {
                return EliteDropSector;
            }
            else if(_rarity == ShipPartRarity.Unique)
            {
                return UniqueDropSector;
            }
            return UniqueDropSector;
        }
        public float GetProbability(ShipPartRarity _rarity)
        {
            if(_rarity == ShipPartRarity.Common)
            {
                return CommonProbability;
            }
            else if(_rarity == ShipPartRarity.Advanced)
            {
                return AdvancedProbability;
            }
            else if(_rarity == ShipPartRarity.Rare)
            {
                return RareProbability;
            }
            else if(_rarity == ShipPartRarity.Elite)
            {
                return EliteProbability;
            }
            else if(_rarity == ShipPartRarity.Unique)
            {
                return UniqueProbability;
            }
            return UniqueProbability;
        }
        public Color GetColor(ShipPartRarity _rarity)
        {
            if(_rarity == ShipPartRarity.Common)
            {
                return CommonColor;
            }
            else if(_rarity == ShipPartRarity.Advanced)
            {
                return AdvancedColor;
            }
            else if(_rarity == ShipPartRarity.Rare)
            {
                return RareColor;
            }
            else if(_rarity == ShipPartRarity.Elite)
            {
                return EliteColor;
            }
            else if(_rarity == ShipPartRarity.Unique)
            {
                return UniqueColor;
            }
            return UniqueColor;
        }
        /// <summary>
        /// Uses the same mapping for names, read in the current client language. An unmatched
        /// rarity falls back to CommonName rather than the Unique name.
        /// </summary>
        public string GetLocalizedName(ShipPartRarity _rarity)
        {
            if(_rarity == ShipPartRarity.Common)
            {
                return CommonName.LocalizedText;
            }
            else if(_rarity == ShipPartRarity.Advanced)
            {
                return AdvancedName.LocalizedText;
            }
            else if(_rarity == ShipPartRarity.Rare)
            {
                return RareName.LocalizedText;
            }
            else if(_rarity == ShipPartRarity.Elite)
            {
                return EliteName.LocalizedText;
            }
            else if(_rarity == ShipPartRarity.Unique)
            {
                return UniqueName.LocalizedText;
            }
            return CommonName.LocalizedText;
        }
    }

    /////////////////////////////////////////////////

    [CreateAssetMenu(menuName = "AldeTor/Global")]
    public class GlobalConfig : ScriptableObject, ISanityCheck
    {
        private static GlobalConfig instance;

        /// <summary>
        /// Inline initialization keeps every section non-null even for an instance that has not
        /// been deserialized.
        /// </summary>
        public ChangelogConfig Changelog = new ChangelogConfig();
        public DDriveConfig DDrive = new DDriveConfig();
        public DailyRaffleGlobalConfig DailyRaffle = new DailyRaffleGlobalConfig();
        public ShipFragmentConfig ShipFragments = new ShipFragmentConfig();

        public static GlobalConfig Instance
        {
            get
            {
                // With no asset found, instance stays null, so each access repeats the Resources
                // search and returns null.
                if (instance == null)
                {
					// Only the Config folder is searched, and when several assets exist the first
					// one returned is cached.
					GlobalConfig[] configs = Resources.LoadAll<GlobalConfig>("Config");
					if(configs.Length > 0) {
						instance = configs [0];
					}
                }
                return instance;
            }
        }

        public bool DoSanityCheck()
        {
            bool result = true;

            // The empty path searches all of Resources, so this can flag assets that Instance,
            // which looks only in Config, would never load.
            GlobalConfig[] configs = Resources.LoadAll<GlobalConfig>("");
            if (configs.Length == 0)
            {
                result = false;
                Debug.LogWarning("No Global Config found.");
            }
            if (configs.Length > 1)
            {
                result = false;
                Debug.LogWarning("Found Multiple Global Configs. There should only be one.");
                // Each duplicate is logged with the asset as context, so selecting the log entry
                // highlights that asset in the editor.
                for (int config = 0; config < configs.Length; ++config)
                {
                    Debug.LogWarning("Duplicate: ", configs[config]);
                }
            }

            return result;
        }
    }
}
