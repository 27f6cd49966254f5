/*
 * Bomb ability that damages every enemy once, DamageDelay seconds after Activate. Activate shows
 * the plane, plays the animation and stores a completion callback. Update does the rest: each
 * enemy gets its own critical roll through getCritFactor and an optional explosion at its
 * position. When the animation stops, the object returns to the pool and the callback runs. Reset
 * subscribes to the ability manager's Reset event, and onObjectReleased unsubscribes it and clears
 * the crit overrides.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using aldetor.config;

namespace aldetor
{
	[RequireComponent(typeof(Prefetchable))]
	public class Bomb_Bomb : IAbility, IPoolingAware
	{
		public double Factor = 1;

		public GameObject BombPlane;
		
		public float DamageDelay;

		public Prefetchable OnHitExplosion;

		public double BaseCritChance;
		public double BaseCritFactor;

		private Animation animationComp;
		private bool active;
		private float elapsedTime;
		private bool damageDone;
		private double damage;
		private Action completionCallback;

		/// <summary>
		/// A negative value means no override, and getCritFactor falls back to the Base values.
		/// </summary>
		private double overridenCritChance = -1.0f;
		private double overridenCritFactor = -1.0f;

		void Awake()
		{
			BombPlane.SetActive(false);
			animationComp = GetComponent<Animation>();
		}
		
		public override void Activate(Action _callback)
		{
			BombPlane.SetActive(true);
			animationComp.Play();
			
			active = true;
			damageDone = false;
			elapsedTime = 0.0f;
			completionCallback = _callback;
		}
		
		public override void SetAbilityValue(double _val)
		{
			// The input is multiplied by Factor before the bomb-damage boost is applied, so 100
			// with Factor 1.5 becomes 150 and then gets boosted.
			damage = BoostHelper.CalculateBoostedValue(_val * Factor, BoostQueryType.BombDamage);
		}

		public override double GetDefaultCritChance()
		{
			return BaseCritChance;
		}
		
		public override double GetDefaultCritFactor()
		{
			return BaseCritFactor;
		}
		
		public override void SetCritStats(double _chance, double _factor)
		{
			overridenCritChance = _chance;
			overridenCritFactor = _factor;
		}

		/// <summary>
		/// Returns the multiplier for one hit: 1 + crit factor when Random.value is at or below the
		/// chance, otherwise 1. With chance 0.2 and factor 0.5, about one hit in five deals 1.5×
		/// damage.
		/// </summary>
		private double getCritFactor()
		{
			double critChance = BaseCritChance;
			if (overridenCritChance >= 0.0f)
				critChance = overridenCritChance;

			if (UnityEngine.Random.value <= critChance)
			{
				double critFactor = BaseCritFactor;
				if (overridenCritFactor >= 0.0f)
					critFactor = overridenCritFactor;

				return 1.0f + critFactor;
			}

			return 1.0f;
		}
		
		void Update()
		{
			transform.rotation = Quaternion.identity;
			
			if (active)
			{
				if (!damageDone)
				{
					elapsedTime += TimeManager.DeltaTime;
					if (elapsedTime >= DamageDelay)
					{
						List<Enemy> _enemies = EnemyManager.Instance.GetAll();
						
						for (int i = 0; i < _enemies.Count; i++)
						{
							if (OnHitExplosion != null)
								PooledObjectManager.Instance.GetObject(OnHitExplosion, _enemies[i].Position, Quaternion.identity);
							
							double critFactor = getCritFactor();
							_enemies[i].Destructible.AddDamage(damage * critFactor, WeaponType.Bomb, false, critFactor > 1.0f);
						}

						damageDone = true;
					}
				}
				
				if (!animationComp.isPlaying)
				{
					BombPlane.SetActive(false);
					
					active = false;
					
					// The callback is moved to a local and the field is cleared before release, so
					// it runs once, after the object is already back in the pool.
					Action completionCallback = this.completionCallback;
					this.completionCallback = null;

					PooledObjectManager.Instance.ReleaseObject(this.gameObject);

					if (completionCallback != null)
						completionCallback();
				}
			}
		}

		void OnDestroy()
		{
			AbilityManager.Instance.Reset -= onAbilityReset;
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
			overridenCritChance = -1.0f;
			overridenCritFactor = -1.0f;

			AbilityManager.Instance.Reset -= onAbilityReset;
			BombPlane.SetActive(false);
		}
		
		public void Reset()
		{
			active = false;
			elapsedTime = 0.0f;
			damageDone = false;

			completionCallback = null;

			AbilityManager.Instance.Reset += onAbilityReset;
		}

		private void onAbilityReset()
		{
			PooledObjectManager.Instance.ReleaseObject(this.gameObject);
		}
	}
}
