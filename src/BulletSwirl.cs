/*
 * Ability parented to the player ship that fires Bullets × Rounds projectiles, one every
 * BurstDelay seconds, fanned around the vertical axis. Reset attaches it to the ship and rewinds
 * the counters, and Activate only stores the completion callback. The object returns to the pool
 * after the last bullet, then the callback runs.
 */
using UnityEngine;
using System;

namespace aldetor
{
	public class BulletSwirl: IAbility, IPoolingAware
	{
		public Prefetchable Projectile;
		public int Rounds;
		public int Bullets;
		public float BurstDelay;
		public float Speed;
		
		private Action completionCallback;
		private double damage;
		private float timeElapsed;
		private int bulletCount;
		
		public override void Activate(Action _callback)
		{
			completionCallback = _callback;
		}
		
		public override void SetAbilityValue(double _val)
		{
			damage = _val;
		}

		public override double GetDefaultCritChance()
		{
			return 0.0;
		}
		
		public override double GetDefaultCritFactor()
		{
			return 0.0;
		}
		
		public override void SetCritStats(double _chance, double _factor)
		{
		}

		
		void Update()
		{
			transform.localPosition = Vector3.zero;
			
			timeElapsed += TimeManager.DeltaTime;
			if (timeElapsed >= BurstDelay)
			{
				// Subtracting instead of zeroing keeps the leftover time so the spacing does not
				// drift, though at most one bullet leaves per frame.
				timeElapsed -= BurstDelay;
				
				// Each bullet turns 360/Bullets degrees further, starting at -180. With 8 bullets
				// they face -180, -135 and so on, and the ninth starts the next round at 180,
				// which is the same heading.
				Quaternion _randomOrientation = Quaternion.Euler(0.0f, -180.0f + bulletCount * (360.0f / Bullets) , 0.0f);
				
				GameObject _newProj = PooledObjectManager.Instance.GetObject(Projectile, transform.position, _randomOrientation);
				SimpleProjectile _simpleProj = _newProj.GetComponent<SimpleProjectile>();
				if (_simpleProj != null)
				{
					_simpleProj.SetDamage(damage);
					_simpleProj.SetSpeed(Speed);
				}
				
				bulletCount++;
				if (bulletCount >= Bullets * Rounds)
				{
					Action callback = completionCallback;
					PooledObjectManager.Instance.ReleaseObject(this.gameObject);
					
					if (callback != null)
						callback();
				}
			}
		}
		
		public void onObjectReleased(GameObject _releasedObject)
		{
		}
		
		public void Reset()
		{
			PlayerShip _player = ShipManager.Instance.PlayerShip;
			if (_player != null)
			{
				transform.SetParent(_player.transform, false);
				transform.localPosition = Vector3.zero;
				transform.rotation = Quaternion.identity;
			}
			
			timeElapsed = 0.0f;
			bulletCount = 0;
		}
	}
}
