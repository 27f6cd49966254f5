/*
 * Plays a bomb animation on a pooled object, raises Damage at the listed delays, and raises Ended
 * when the animation stops before returning itself to the pool. Subscribers attach to both events
 * before calling Activate, which shows the plane, starts the animation and rewinds the timers.
 * Update drives everything after that and keeps the world rotation fixed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace aldetor
{
	[RequireComponent(typeof(Prefetchable))]
	public class BombVisualization: MonoBehaviour, IPoolingAware
	{
		public GameObject BombPlane;

		/// <summary>
		/// Seconds since Activate at which Damage fires, all measured on one running clock, so
		/// {0.3, 0.8} gives hits at 0.3 s and 0.8 s. At most one entry is consumed per frame.
		/// </summary>
		public List<float> DamageDelay;

		public event Action Damage;
		public event Action Ended;

		private Animation animationComp;
		private bool active;
		private float elapsedTime;
		private bool damageDone;
		private int damageIdx;
		
		void Awake()
		{
			BombPlane.SetActive(false);
			animationComp = GetComponent<Animation>();
		}

		public void Activate()
		{
			BombPlane.SetActive(true);
			animationComp.Play();
			
			active = true;
			damageDone = false;
			elapsedTime = 0.0f;
			damageIdx = 0;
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
						if (Damage != null)
							Damage();

						damageIdx++;
						if(damageIdx >= DamageDelay.Count)
							damageDone = true;
					}
				}
				
				if (!animationComp.isPlaying)
				{
					BombPlane.SetActive(false);

					active = false;

					if (Ended != null)
						Ended();

					PooledObjectManager.Instance.ReleaseObject(this.gameObject);
				}
			}
		}
		
		public void onObjectReleased(GameObject _releasedObject)
		{
			BombPlane.SetActive(false);
		}
		
		public void Reset()
		{
			active = false;
			elapsedTime = 0.0f;
			damageDone = false;
		}
	}
}
