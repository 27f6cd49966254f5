/*
 * Spawns Count pooled LaserRay objects, one every Delay seconds after Activate, then stops. Each
 * ray gets the stored damage and no crit. When an enemy exists the ray comes from the pool with no
 * position given; otherwise it is placed at a random screen position of the main camera.
 */
using aldetor.util;
using UnityEngine;

namespace aldetor
{
	public class LaserStorm : MonoBehaviour, IPrefetchRequired
	{
		public Prefetchable LaserRay;
		public float Delay;
		public int Count;

		private float elapsedTime = 0f;
		private bool active = false;
		private int laserCount = 0;

		private double damage;

		private CachedCamera cachedCamera = new CachedCamera();

		private void Awake()
		{
		}

		public void SetDamage(double _damage)
		{
			damage = _damage;
		}

		private void Update()
		{
			if (active)
			{
				elapsedTime += TimeManager.DeltaTime;
				// Subtracting Delay keeps the leftover time, and at most one ray spawns per frame.
				if (elapsedTime >= Delay)
				{
					elapsedTime -= Delay;

					Enemy enemy = EnemyManager.Instance.GetRandomEnemy();
					if (enemy != null)
					{
						GameObject obj = PooledObjectManager.Instance.GetObject(LaserRay);
						LaserRay ray = obj.GetComponent<LaserRay>();
						ray.SetDamage(damage, false);
					}
					else
					{
						Vector3 dest = GameUtil.GetRandomScreenPosition(cachedCamera.Main);

						PooledObjectManager.Instance.GetObject(LaserRay, dest, Quaternion.identity).GetComponent<LaserRay>().SetDamage(damage, false);
					}

					laserCount++;
					if (laserCount >= Count)
					{
						active = false;
					}
				}
			}
		}

		/// <summary>
		/// Restarts the sequence, including one that was already running.
		/// </summary>
		public void Activate()
		{
			active = true;
			elapsedTime = 0f;
			laserCount = 0;
		}

		/// <summary>
		/// Prefetches exactly as many rays as one storm spawns.
		/// </summary>
		public PrefetchInfo[] RequiredPrefetchables
		{
			get
			{
				return new PrefetchInfo[]
				{
					new PrefetchInfo { Prefab = LaserRay, Count = Count },
				};
			}
		}
	}
}
