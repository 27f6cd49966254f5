/*
 * Base contract for weapons: subclasses accept damage, DPS, speed, target, crit and boost settings
 * and can be started and stopped, while Identifier and IgnoreInitialActivate are plain data for
 * other code to read.
 */
using aldetor.statemachine;
using UnityEngine;

namespace aldetor
{
    public abstract class Weapon : MonoBehaviour
    {
        public bool IgnoreInitialActivate;
        public string Identifier;
        public abstract void SetSpeedFactor (double _speedFactor);
        public abstract void SetDamage (double _damage);
        public abstract void SetDPS(double _dps);
        public abstract void SetTarget (Destructible _target);
        public abstract double GetDefaultCritChance();
        public abstract double GetDefaultCritFactor();
        public abstract void SetCritStats(double _chance, double _factor);
        public abstract void SetBoost(bool _val);
        public abstract void ActivateWeapon();
        public abstract void DeactivateWeapon();
    }
}
