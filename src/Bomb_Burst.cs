/*
 * Multi-hit bomb ability in which every entry of DamageDelay triggers a round that damages all
 * current enemies. Each enemy gets its own critical roll and an optional explosion. Activate shows
 * the plane, plays the animation, stores the completion callback and rewinds the hit index. Update
 * advances time and, once the animation stops, returns the object to the pool before running the
 * callback. Reset and onObjectReleased attach and detach the ability manager's Reset handler
 * around each pooled use.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using aldetor.config;

namespace aldetor
{
	[RequireComponent(typeof(Prefetchable))]
	public class Bomb_Burst: IAbility, IPoolingAware
	{
		public double BaseCritChance;
		public double BaseCritFactor;
		public float DamageFactor = 1.0f;

		public GameObject BombPlane;
		/// <summary>
		/// Thresholds in seconds are measured from Activate, not from the previous hit, so {0.2,
		/// 0.6} hits at 0.2 s and 0.6 s. Indexing starts at 0, so the list needs at least one
		/// entry.
		/// </summary>
		public List<float> DamageDelay;		
		
		public Prefetchable OnHitExplosion;
		
		private Animation animationComp;
		private bool active;
		private float elapsedTime;
		private bool damageDone;
		private double damage;
		private Action completionCallback;
		private int damageIdx;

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
			damageIdx = 0;
		}
		
		public override void SetAbilityValue(double _val)
		{
			damage = BoostHelper.CalculateBoostedValue(_val * DamageFactor, BoostQueryType.BombDamage);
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
				
				// A factor of 0.5 makes a critical hit deal 1.5× the stored damage.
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
					if (elapsedTime >= DamageDelay[damageIdx])
					{
						List<Enemy> _enemies = EnemyManager.Instance.GetAll();
						
						for (int i = 0; i < _enemies.Count; i++)
						{
							if (OnHitExplosion != null)
								PooledObjectManager.Instance.GetObject(OnHitExplosion, _enemies[i].Position, Quaternion.identity);
							
							double critFactor = getCritFactor();
							_enemies[i].Destructible.AddDamage(damage * critFactor, WeaponType.Bomb, false, critFactor > 1.0f);
						}

						// Only one threshold is consumed per frame, and if the animation finishes
						// first, the remaining rounds are skipped.
						damageIdx++;
						if(damageIdx >= DamageDelay.Count)
							damageDone = true;
					}
				}
				
				if (!animationComp.isPlaying)
				{
					BombPlane.SetActive(false);
					
					active = false;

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
			AbilityManager.Instance.Reset -= onabilityReset;
		}
		
		public void onObjectReleased(GameObject _releasedObject)
		{
			overridenCritChance = -1.0f;
			overridenCritFactor = -1.0f;

			AbilityManager.Instance.Reset -= onabilityReset;
			BombPlane.SetActive(false);
		}
		
		public void Reset()
		{
			active = false;
			elapsedTime = 0.0f;
			damageDone = false;
			
			completionCallback = null;

			// This pairs with the removal in onObjectReleased so the handler is attached once per
			// pooled use. An ability-manager reset sends the burst straight back to the pool.
			AbilityManager.Instance.Reset += onabilityReset;	
		}

		private void onabilityReset()
		{
			PooledObjectManager.Instance.ReleaseObject(this.gameObject);
		}
	}
}
