/*
 * A pooled shield ability that lasts for a set time instead of absorbing a set amount of damage.
 * SetAbilityValue boosts the Time field into capacityTime, and Activate restarts the clock and
 * stores the callback. Each Update advances the clock by TimeManager.DeltaTime. When the clock
 * reaches capacityTime, the callback runs, CapacityUsed is raised and the object goes back to the
 * pool. Reset and onObjectReleased attach the shield to and detach it from the player ship, the
 * shield UI and AbilityManager.Reset.
 */
using System;
using aldetor.config;
using aldetor.ui;
using UnityEngine;

namespace aldetor
{
    [RequireComponent (typeof(Prefetchable))]
    public class PlayerTimeShield : IAbility, IShield, IPoolingAware
    {
        public Vector3 Offset;
        public Collider ColliderObj;
        public float Time;

        float timeElapsed = 0.0f;
        double capacityTime = 0.0f;
        Action completionCallback;

        public event Action<IShield> CapacityUsed;

        public float CapacityPercentage
        {
            get
            {
                // Share of the time still remaining. With capacityTime 10 and 4 seconds elapsed,
                // it returns 0.6.
                return 1.0f - timeElapsed / (float)capacityTime;
            }
        }

        public Collider GetCollider()
        {
            return ColliderObj;
        }

        public void SetCapacityByHealth(double _health){
        }

        public double Capacity { get; private set; }
        
        /// <summary>
        /// Returns 0 for every input, the same value the capacity shield returns when it fully
        /// absorbs a hit. The shield itself is not reduced by the hit.
        /// </summary>
        public double UseCapacity(double _val)
        {
            return 0.0f;
        }

        public double TestUseCapacity(double _val)
        {
            return 0.0f;
        }

        void Update()
        {
            transform.localPosition = Offset;
            transform.rotation = Quaternion.identity;

            // The clock advances by TimeManager.DeltaTime, so it follows that manager's time.
            timeElapsed += TimeManager.DeltaTime;
            if (timeElapsed >= capacityTime)
            {
                // The callback is cleared before it runs so it fires only once. Release comes
                // last, after the callback and the CapacityUsed listeners have seen the shield
                // expire.
                Action callback = completionCallback;
                completionCallback = null;
                if (callback != null)
                {
                    callback();
                }

                if (CapacityUsed != null)
                {
                    CapacityUsed(this);
                }

                PooledObjectManager.Instance.ReleaseObject(gameObject);
            }
        }

        void OnDestroy()
        {
            AbilityManager.Instance.Reset -= onAbilityReset;
        }

        /// <summary>
        /// Same pattern as the capacity shield: releasing this object detaches it from the UI and
        /// the ship, and any other released object sends this shield back to the pool.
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
            // The clock is restarted here as well as in Activate, so a reused object starts with
            // full time.
            timeElapsed = 0.0f;
            PlayerShip ship = ShipManager.Instance.PlayerShip;
            if (ship)
            {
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

            AbilityManager.Instance.Reset += onAbilityReset;
        }

        void onAbilityReset()
        {
            PooledObjectManager.Instance.ReleaseObject(gameObject);
        }

        public override void Activate(Action _callback)
        {
            timeElapsed = 0.0f;
            completionCallback = _callback;
        }

        public override void SetAbilityValue(double _val)
        {
            // The incoming value is not used. The duration comes from the Time field, boosted by
            // the shield boost.
            capacityTime = BoostHelper.CalculateBoostedValue(Time, BoostQueryType.Shield);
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
