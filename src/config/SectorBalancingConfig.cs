/*
 * Asset selecting a balancing formula for one SectorBalancingType under given conditions.
 * DoSanityCheck requires exactly one Default config per balancing type across all of Resources.
 */
using UnityEngine;
using aldetor.balancing;
using aldetor.debug;
using aldetor.conditions;
using System.Collections.Generic;

namespace aldetor.config
{
    [CreateAssetMenu(menuName = "AldeTor/Sector Balancing")]
    public class SectorBalancingConfig : ScriptableObject, ISanityCheck
    {
        public SectorBalancingType BalancingType;
        public bool Default;
        public GameConditionList Conditions;
        public BalancingFormula Balancing;

        public bool DoSanityCheck()
        {
            bool result = true;

            SectorBalancingConfig[] configs = Resources.LoadAll<SectorBalancingConfig>("");
            Dictionary<SectorBalancingType, int> defaultCount = new Dictionary<SectorBalancingType, int>();
            // Types appear in the count even with zero defaults, so a type whose configs are all
            // non-default fails. Example: one default for the type passes, and zero or two fail
            // with warnings. A type without any config is not checked.
            for(int i = 0; i < configs.Length; ++i)
            {
                SectorBalancingConfig config = configs[i];

                if(!defaultCount.ContainsKey(config.BalancingType))
                {
                    defaultCount.Add(config.BalancingType, 0);
                }

                if(config.Default)
                {
                    ++defaultCount[config.BalancingType];
                }
            }

            foreach(var pair in defaultCount)
            {
                if(pair.Value != 1)
                {
                    Debug.LogWarning("Found error Sector config of type: " + pair.Key);
                    Debug.LogWarning("Default count is: " + pair.Value);
                    result = false;
                }
            }

            return result;
        }
    }
}
