/*
 * Wraps a ProjectileWeapon as a pooled ability. SetAbilityValue turns the ability value into
 * boosted DPS for the weapon. Activate starts the weapon's script and calls the caller back when
 * the script completes. Crit queries are forwarded to the weapon. Reset parents the object to the
 * player ship and subscribes to AbilityManager.Reset, which sends the ability back to the pool.
 */
using System;
using aldetor.config;
using UnityEngine;

namespace aldetor
{
    public class ProjectileWeaponAbility : IAbility, IPoolingAware
    {
        public ProjectileWeapon Weapon;
        public WeaponType Type;

        Action completionCallback;
        public double DPSFactor = 1.0;

        public override void Activate(Action _callback)
        {
            completionCallback = _callback;

            // Removed again in onWeaponCompleted, so completions of later runs do not reach this
            // activation's handler.
            Weapon.StateMachineCompleted += onWeaponCompleted;
            Weapon.ActivateWeapon();
        }

        void onWeaponCompleted()
        {
            Weapon.StateMachineCompleted -= onWeaponCompleted;

            // Cleared before it runs so the same callback cannot fire twice.
            Action callback = completionCallback;
            completionCallback = null;
            if (callback != null)
            {
                callback();
            }

        }

        public override void SetAbilityValue(double _val)
        {
            // The boost type follows the weapon type, and any type other than Bomb, Projectile or
            // Laser uses the machine gun damage boost. A value of 100 with DPSFactor 1.5 is
            // boosted from 150.
            BoostQueryType boostType = BoostQueryType.MachineGunDamage;
            if (Type == WeaponType.Bomb){
                boostType = BoostQueryType.BombDamage;
            }else if (Type == WeaponType.Projectile){
                boostType = BoostQueryType.MachineGunDamage;
            }else if (Type == WeaponType.Laser){
                boostType = BoostQueryType.LaserDamage;
            }
            double val = BoostHelper.CalculateBoostedValue (_val * DPSFactor, boostType);

            Weapon.SetDPS (val);
        }
        public override double GetDefaultCritChance()
        {
            return Weapon.GetDefaultCritChance();
        }
        public override double GetDefaultCritFactor()
        {
            return Weapon.GetDefaultCritFactor();
        }
        public override void SetCritStats(double _chance, double _factor)
        {
            Weapon.SetCritStats(_chance, _factor);
        }

        void OnDestroy()
        {
            AbilityManager.Instance.Reset -= onAbilityReset;
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            AbilityManager.Instance.Reset -= onAbilityReset;
            // Unsubscribes on every release. If another object was released, this ability releases
            // itself as well.
            if (_releasedObject != gameObject)
            {
                PooledObjectManager.Instance.ReleaseObject(gameObject);
            }
        }



        public void Reset()
        {
            PlayerShip ship = ShipManager.Instance.PlayerShip;
            if (ship != null)
            {
                transform.SetParent(ship.transform, false);
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
            }

            AbilityManager.Instance.Reset += onAbilityReset;
        }

        void onAbilityReset()
        {
            PooledObjectManager.Instance.ReleaseObject(gameObject);
        }

        void Update()
        {
            // Pinned to its parent's origin and rotation every frame.
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }
    }

}
