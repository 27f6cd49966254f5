/*
 * Asset for one upgradeable ship property: its type, whether it is that type's default,
 * conditions, value and cost formulas, display text and strength descriptions. DoSanityCheck
 * requires exactly one default per type across Resources.
 */
using UnityEngine;
using aldetor.balancing;
using aldetor.debug;
using aldetor.conditions;
using System.Collections.Generic;

namespace aldetor.config
{	 
	[CreateAssetMenu(menuName = "AldeTor/Player Ship Property")]
    public class PlayerShipPropertyConfig : ScriptableObject, ISanityCheck
    {
        public ShipPropertyType Type;
        public bool Default;
        public GameConditionList Conditions;
        public Sprite Image;
        public BalancingFormula Value;
        public BalancingFormula Cost;
        public LocalizableTextProperty Name;
        public LocalizableTextProperty Description;
        public string PropertyName;
        public StrengthDescriptionList strengthDescription;
          
        public bool DoSanityCheck()
        {
            bool result = true;

            PlayerShipPropertyConfig[] configs = Resources.LoadAll<PlayerShipPropertyConfig>("");
            Dictionary<ShipPropertyType, int> defaultCount = new Dictionary<ShipPropertyType, int>();
            // Every type seen gets an entry, even at zero, so a type whose configs are all
            // non-default reports 0 and fails. Example: two Hull configs both marked Default give
            // 2 and fail. A type with no config at all is never checked.
            for(int i = 0; i < configs.Length; ++i)
            {
                PlayerShipPropertyConfig config = configs[i];

                if(!defaultCount.ContainsKey(config.Type))
                {
                    defaultCount.Add(config.Type, 0);
                }

                if(config.Default)
                {
                    ++defaultCount[config.Type];
                }
            }

            foreach(var pair in defaultCount)
            {
                if(pair.Value != 1)
                {
                    Debug.LogWarning("Found error PlayerShip Property config of type: " + pair.Key);
                    Debug.LogWarning("Default count is: " + pair.Value);
                    result = false;
                }
            }

            return result;
        }
    }
}
