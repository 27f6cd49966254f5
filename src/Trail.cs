/*
 * Returns this trail object to PooledObjectManager once it has stood still for the TrailRenderer's
 * time and none of its particle systems is playing. Each frame with movement restarts that
 * countdown, so the trail has time to fade before release.
 */
using System.Collections.Generic;
using aldetor.balancing;
using UnityEngine;

namespace aldetor
{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(Prefetchable), typeof(TrailRenderer))]
	public class Trail : MonoBehaviour, IPoolingAware
	{
		public List<ParticleSystem> Particles = new List<ParticleSystem>();

		private bool moving;
		private Vector3 lastPosition;
		private float inactiveTimer;
		private TrailRenderer trailRendererComp;
		private float trailTime;

		private void Awake()
		{
			trailRendererComp = GetComponent<TrailRenderer>();
			trailTime = trailRendererComp.time;
		}

		/// <summary>
		/// Stopping the particles lets the release check in Update pass once the trail has also
		/// stood still long enough.
		/// </summary>
		public void StopSpawningParticles()
		{
			for (int i = 0; i < Particles.Count; ++i) {
				Particles[i].Stop();
			}
		}

		private void Update()
		{
			// Any change in position since the last frame counts as movement. On the first frame,
			// lastPosition is the origin.
			if ((lastPosition - transform.position).sqrMagnitude > 0) {
				moving = true;
				inactiveTimer = trailTime;
			} else {
				moving = false;
			}

			lastPosition = transform.position;

			if (!moving) {
				inactiveTimer -= TimeManager.DeltaTime;
			}
			bool anyParticlesPlaying = false;
			for (int i = 0; i < Particles.Count; ++i) {
				if (Particles[i].isPlaying) {
					anyParticlesPlaying = true;
					break;
				}
			}
			if (inactiveTimer < 0 && !anyParticlesPlaying) {
				PooledObjectManager.Instance.ReleaseObject(gameObject);
			}
		}

		public void onObjectReleased(GameObject _releasedObject)
		{}

		public void Reset()
		{
			moving = true;	// let our target reset the position for us.
		}
	}
}
