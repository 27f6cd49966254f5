/*
 * Drives a LaserWeapon for a drone: once activated it locks onto a random enemy, turns toward it
 * at up to 60 degrees per second, and switches the beam on after any pending wait has run out. A
 * lock is dropped when the target dies, is disabled, stops being alive or leaves the main camera
 * view; the beam is then shut off and a 0.5 second wait starts before the next lock fires. Reset
 * deactivates the drone and unsubscribes from the target's Died event.
 */
using UnityEngine;
using aldetor.util;

namespace aldetor
{
	[RequireComponent(typeof(LaserWeapon))]
	public class Drone : MonoBehaviour, IPoolingAware
	{
		public enum State
		{
			None,
			TargetLocked,
			Waiting,
		}

		private LaserWeapon weapon;

		private bool active;
		private Destructible target;

		private State state;
		/// <summary>
		/// Counts down only in the Waiting state; the beam may fire once it is at or below zero.
		/// </summary>
		private float waitTimer;

		private CachedCamera camera = new CachedCamera();

		void Awake()
		{
			weapon = GetComponent<LaserWeapon>();
		}

		public void SetDPS(double _dps)
		{
			weapon.SetDPS(_dps);
		}

		public void SetCritStats(double _chance, double _factor)
		{
			weapon.SetCritStats(_chance, _factor);
		}

		/// <summary>
		/// After Reset the wait timer is 0, so the beam can switch on in the first frame a target
		/// is found.
		/// </summary>
		public void Activate()
		{
			active = true;
			state = State.Waiting;
			weapon.ActivateWeapon();
		}

		/// <summary>
		/// Dead enemies are ignored, so Update tries another random enemy on the next frame.
		/// </summary>
		private void SetTarget(Enemy _enemy)
		{
			Destructible d = _enemy.GetComponent<Destructible>();
			if (d != null && d.IsAlive)
			{
				target = d;

				// Each lock adds a Died handler, which is removed when the target is released
				// or the drone is reset.
				d.Died += onObjectDied;
			}
		}

		private void releaseTarget()
		{
			if (target != null)
			{
				target.Died -= onObjectDied;
			}
			target = null;
			weapon.DeactivateBeam();

			state = State.Waiting;
			waitTimer = 0.5f;
		}

		private void onObjectDied(Destructible _destructible)
		{
			releaseTarget();
		}

		void Update()
		{
			if (active)
			{
				if (state == State.Waiting && waitTimer >= 0f)
				{
					waitTimer -= TimeManager.DeltaTime;
				}

				if (target != null)
				{
					// Releasing also deactivates the beam, so a target that leaves the screen
					// stops taking damage.
					if (!target.gameObject.activeInHierarchy || !target.IsAlive || !GameUtil.IsVisible(camera.Main, target.ColliderPosition))
					{
						releaseTarget();
					}
				}

				if (target == null)
				{
					Enemy e = EnemyManager.Instance.GetRandomEnemy();
					if (e)
					{
						SetTarget(e);
					}
				}

				if (target != null)
				{
					// The beam switches on only after the wait, but the drone keeps turning toward
					// the target during it.
					if (state == State.Waiting && waitTimer <= 0f)
					{
						weapon.ActivateBeam();
						state = State.TargetLocked;
					}

					Quaternion target_rot = Quaternion.LookRotation((target.ColliderPosition - transform.position).normalized, Vector3.up);
					// RotateTowards limits turning to 60 degrees per second of game time.
					transform.rotation = Quaternion.RotateTowards(transform.rotation, target_rot, 60 * TimeManager.DeltaTime);
				}
			}
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
			
		}

		public void Reset()
		{
			active = false;
			state = State.None;
			if (target != null)
			{
				target.Died -= onObjectDied;
			}
			target = null;
			waitTimer = 0f;
		}
	}
}
