/*
 * Serializable pairing of a ship property type with formulas for its value and costs.
 */
using UnityEngine;
using aldetor.balancing;

namespace aldetor.config
{
    [System.Serializable]
    public class PlayerShipUpgradeProperty
    {
        public ShipPropertyType Type;
        public BalancingFormula Value;
        public BalancingFormula Costs;
    }
}
