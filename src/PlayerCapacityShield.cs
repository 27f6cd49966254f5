/*
 * A pooled shield ability that absorbs a set amount of damage and then returns itself to the pool.
 * SetAbilityValue sizes the capacity from the ability value, and Activate stores the completion
 * callback. Reset attaches the shield to the player ship, registers it with the ship's
 * Destructible and the shield UI, and subscribes to AbilityManager.Reset. UseCapacity drains the
 * capacity. When it runs out, the object is released, and onObjectReleased undoes those
 * registrations before the callback runs.
 */
using System;
using aldetor.config;
using UnityEngine;

namespace aldetor
{
    [RequireComponent (typeof(Prefetchable))]
    public class PlayerCapacityShield : IAbility, IShield, IPoolingAware
    {
        public Vector3 Offset;
        public Collider ColliderObj;
        public double CapacityFactor;

        double shieldCapacity;
        double currentCapacity;
        Action completionCallback;

        public event Action<IShield> CapacityUsed;

        public float CapacityPercentage
        {
            get
            {
                // Fraction of capacity left, 1 when full. With capacity 100 and 25 used, it
                // returns 0.75.
                return (float)(currentCapacity / shieldCapacity);
            }
        }
        /// <summary>
        /// Sets both the maximum and the current amount, so a new value also refills the shield.
        /// </summary>
        void setCapacity(double _capacity)
        {
            shieldCapacity = _capacity;
            currentCapacity = _capacity;
        }

        public Collider GetCollider()
        {
            return ColliderObj;
        }

        public void SetCapacityByHealth(double _health){
        }

        /// <summary>
        /// Returns the damage the shield did not absorb. With 30 left, a hit of 20 leaves 10 and
        /// returns 0; a hit of 50 empties the shield and returns 20.
        /// </summary>
        public double UseCapacity(double _val)
        {
            if (currentCapacity >= _val) {
                currentCapacity -= _val;
                return 0.0f;
            }

            double returnVal = _val - currentCapacity;
            currentCapacity = 0.0f;
            // The callback is cleared before it runs, so a second hit that overflows the shield
            // does not call it again.
            var callback = completionCallback;
            completionCallback = null;
            PooledObjectManager.Instance.ReleaseObject(gameObject);

            if (callback != null)
            {
                callback();
            }
            return returnVal;
        }
        /// <summary>
        /// Same arithmetic as UseCapacity, but it neither changes the capacity nor releases the
        /// object.
        /// </summary>
        public double TestUseCapacity (double _val){
            if (currentCapacity >= _val) {
                return 0.0f;
            }
            return _val - currentCapacity;
        }

        void Update()
        {
            // Reapplied every frame so the shield keeps its offset from its parent and a
            // world-aligned rotation whatever the ship does.
            transform.localPosition = Offset;
            transform.rotation = Quaternion.identity;
        }

        /// <summary>
        /// Unsubscribes in case the object is destroyed while still subscribed to
        /// AbilityManager.Reset.
        /// </summary>
        void OnDestroy()
        {
            AbilityManager.Instance.Reset -= onAbilityReset;
        }

        /// <summary>
        /// When this object is released, the method undoes what Reset set up. When any other object
        /// is passed in, this shield also sends itself back to the pool.
        /// </summary>
        public void onObjectReleased(GameObject _releasedObject)
        {
            if (_releasedObject == gameObject)
            {
                AbilityManager.Instance.Reset -= onAbilityReset;
                var shieldUi = GameObject.FindObjectOfType<aldetor.ui.PlayerShieldUI>();
                if (shieldUi != null)
                {
                    shieldUi.Unbind();
                }

                PlayerShip ship = ShipManager.Instance.PlayerShip;
                if (ship)
                {
                    ship.Destructible.RemoveShield();
                }
            }
            else
            {
                PooledObjectManager.Instance.ReleaseObject(gameObject);
            }
        }

        public void Reset()
        {
            PlayerShip ship = ShipManager.Instance.PlayerShip;
            if (ship)
            {
                // worldPositionStays is false, so the Offset applied next is relative to the ship.
                transform.SetParent(ship.transform, false);
                transform.localPosition = Offset;
                transform.rotation = Quaternion.identity;
                ship.Destructible.AddShield (this);
            }

            var shieldUi = GameObject.FindObjectOfType<aldetor.ui.PlayerShieldUI>();
            if (shieldUi != null)
            {
                shieldUi.Bind(this);
            }

            // This subscription is removed again in onObjectReleased and OnDestroy.
            AbilityManager.Instance.Reset += onAbilityReset;
        }

        /// <summary>
        /// Any ability reset returns this shield to the pool immediately, without running the
        /// completion callback.
        /// </summary>
        void onAbilityReset()
        {
            PooledObjectManager.Instance.ReleaseObject(gameObject);
        }

        public override void Activate(Action _callback)
        {
            completionCallback = _callback;
        }

        public override void SetAbilityValue(double _val)
        {
            // Capacity is the ability value times CapacityFactor, then boosted by the shield
            // boost.
            double val = BoostHelper.CalculateBoostedValue(_val * CapacityFactor, BoostQueryType.Shield);
            setCapacity (val);
        }

        public override double GetDefaultCritChance()
        {
            return 0;
        }

        public override double GetDefaultCritFactor()
        {
            return 0;
        }

        public override void SetCritStats(double _chance, double _factor)
        {
        }

    }
}
