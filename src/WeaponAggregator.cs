/*
 * Splits a damage or DPS total across several weapons in proportion to each entry's Factor and
 * passes each weapon its share through SetDamage or SetDPS.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using aldetor.statemachine;
using aldetor.util;
using UnityEngine;

namespace aldetor
{
    [Serializable]
    public class WeaponDPSDEntry
    {
        /// <summary>
        /// A relative weight; only its ratio to the other entries' factors matters.
        /// </summary>
        public double Factor;
        public Weapon Weapon;
    }
    
    public class WeaponAggregator : MonoBehaviour
    {
        public List<WeaponDPSDEntry> Weapons = new List<WeaponDPSDEntry>();

        public void DistributeDamage(double _damage)
        {
            double totalFactor = 0;
            for (int k=0; k<Weapons.Count; ++k)
            {
                totalFactor += Weapons[k].Factor;
            }

            for (int k=0; k<Weapons.Count; ++k)
            {
                Weapon set = Weapons[k].Weapon;
                // Each share is normalized by the sum of all factors. Factors 1 and 3 with a total
                // of 100 give 25 and 75.
                double factor = Weapons[k].Factor/totalFactor;
                set.SetDamage(_damage*factor);
            }
        }

        public void DistributeDPS(double _dps)
        {
            double totalFactor = 0;
            for (int k=0; k<Weapons.Count; ++k)
            {
                totalFactor += Weapons[k].Factor;
            }

            for (int k=0; k<Weapons.Count; ++k)
            {
                Weapon set = Weapons[k].Weapon;
                double factor = Weapons[k].Factor/totalFactor;
                set.SetDPS(_dps*factor);
            }
        }
    }
}
