/*
 * Asset pairing a BoostType with conditions, balancing formulas for value and cost, and a chance.
 */
using UnityEngine;
using aldetor.balancing;
using aldetor.conditions;

namespace aldetor.config
{
    [CreateAssetMenu(menuName = "AldeTor/Permanent Boost")]
    public class PermanentBoostConfig : ScriptableObject
    {
        public GameConditionList Conditions;
        public BoostType Type;
        public BalancingFormula Value;
        public BalancingFormula Cost;
        public float Chance;
    }
}
