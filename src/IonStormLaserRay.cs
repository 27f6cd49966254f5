/*
 * Drives a LineRenderer beam that alternates on and off phases, turning toward an enemy and
 * damaging Destructibles along its ray while on. Reset sets the countdown to offset, and after
 * that BeamTime on-phases and Pause off-phases alternate. Each phase change calls ActivateLaser or
 * DeactivateLaser, which ease width and brightness over 0.2 s. The state field gates everything:
 * Activate starts the cycle, and Deactivate waits for a fade-out before going Inactive.
 * onObjectReleased clears the crit overrides.
 */
using UnityEngine;
using System;
using aldetor;
using aldetor.util;

namespace aldetor
{
	[RequireComponent(typeof(LineRenderer))]
	public class IonStormLaserRay : MonoBehaviour, IPoolingAware
	{
		public enum TargetMode {
			Once,
			Retarget,
			Static
		}

		public enum State {
			Inactive,
			Active,
			PendingShutdown
		}

		public float Width;
		public Vector2 Speed;
		public float offset;
		public float BeamTime;
		public float Pause;
		public TargetMode Mode;

		private double currentCritFactor;
		private double damage;
		private LineRenderer lineRenderer;
		private Material mat;
		private ValueEasing widthEasing;
		private ValueEasing colorEasing;
		private float timer;
		private bool laserState;
		private bool beamActive;
		private State state = State.Inactive;
		/// <summary>
		/// Negative means no override; getCritFactor then uses chance 0 and factor 0, which gives a
		/// factor of 1.
		/// </summary>
		private double overridenCritChance = -1d;
		private double overridenCritFactor = -1d;

		private float damageTextTimer;
		private double accumulatedDamage;

		private Enemy enemy;

		public void SetCritStats(double _chance, double _factor)
		{
			overridenCritChance = _chance;
			overridenCritFactor = _factor;
		}

		public bool BeamActive {
			get {
				return beamActive;
			}
		}

		public void Activate()
		{
			state = State.Active;
		}

		public void Deactivate()
		{
			// If the beam is on, shutdown waits in PendingShutdown until an off phase's fade-out
			// ends in Update; if it is off, the state goes Inactive at once.
			state = State.PendingShutdown;
			if (!beamActive) {
				state = State.Inactive;
			}
		}

		public void SetDamage(double _damage)
		{
			damage = _damage;
		}

		private void Awake()
		{
			lineRenderer = GetComponent<LineRenderer>();
			// Gives this ray its own material, so scrolling mainTextureOffset does not move the
			// texture of other rays.
			mat = new Material (lineRenderer.material);
			lineRenderer.material = mat;
		}

		private void Update()
		{
			if (enemy != null && !enemy.gameObject.activeInHierarchy) {
				enemy = null;
			}

			if (state == State.Inactive) {
				return;
			}

			// Retarget mode picks a new target as soon as the old one is lost, instead of waiting
			// for the next beam start.
			if (enemy == null && Mode == TargetMode.Retarget) {
				enemy = EnemyManager.Instance.GetEnemyWithMostHealth ();
			}

			float dt = TimeManager.DeltaTime;
			damageTextTimer += dt;

			mat.mainTextureOffset += dt * Speed;
			if (widthEasing != null) {
				widthEasing.Increase(dt);
				lineRenderer.SetWidth(widthEasing.Current, widthEasing.Current);
				if (widthEasing.EndReached) {
					widthEasing = null;
				}
			}

			if (colorEasing != null) {
				colorEasing.Increase(dt);
				lineRenderer.SetColors(Color.white * colorEasing.Current, Color.white * colorEasing.Current);
				if (colorEasing.EndReached) {
					colorEasing = null;
					// beamActive turns false only when the fade-out from DeactivateLaser finishes,
					// so damage continues through that 0.2 s fade.
					if (!laserState) {
						beamActive = false;
					}

					if (state == State.PendingShutdown && !beamActive) {
						state = State.Inactive;
					}
				}
			}

			// When the timer drops below zero the phase flips and the next phase length is added,
			// so leftover time carries over. Example: offset 0.5, BeamTime 2, Pause 1, laserState
			// false: the beam turns on after 0.5 s, off at 2.5 s and on again at 3.5 s.
			timer -= dt;
			if (timer < 0f) {
				laserState = !laserState;
				if (laserState) {
					timer += BeamTime;
					ActivateLaser();
				} else {
					timer += Pause;
					DeactivateLaser();
				}
			}

			// damage is per second: it is scaled by frame time, then by the crit factor drawn at
			// beam start, and reported as a crit when that factor is above 1.
			double currentDamage = damage * dt;
			if (beamActive) {
				var ray = new Ray(transform.position, transform.rotation * Vector3.forward);
				// RaycastAll returns every hit on the Enemy layer along the ray, not just the
				// nearest one, so each enemy the beam crosses takes damage.
				var hits = Physics.RaycastAll(ray, 100000000, 1 << LayerMask.NameToLayer("Enemy"));
				foreach (var hit in hits) {
					var destructible = hit.collider.gameObject.GetComponentInParent<Destructible>(); 
					if (destructible != null) {
						destructible.AddDamage(currentDamage * currentCritFactor, WeaponType.Laser, false, currentCritFactor > 1f);
					}
				}
			}
			if (enemy != null) {
				var newRotation = Quaternion.LookRotation(enemy.Position - transform.position, Vector3.up);
				// Turns at most 90 degrees per second toward the target, in both on and off
				// phases.
				transform.rotation = Quaternion.RotateTowards(transform.rotation, newRotation, 90f * TimeManager.DeltaTime);
			}
		}

		private void ActivateLaser()
		{
			if (enemy != null) {
				// Unsubscribing before choosing a new target stops a release of the previous
				// target from clearing the new one.
				enemy.Destructible.ObjectReleased -= onTargetDestructed;
			}
			if (Mode != TargetMode.Static) {
				enemy = EnemyManager.Instance.GetEnemyWithMostHealth ();
			}

			// Snaps to face the new target at once; after that, Update only turns the ray
			// gradually.
			if (enemy) {
				enemy.Destructible.ObjectReleased += onTargetDestructed;
				var newRotation = Quaternion.LookRotation(enemy.Position - transform.position, Vector3.up);
				transform.rotation = newRotation;	
			}

			widthEasing = new ValueEasing (0f, Width, 0.2f, EasingEquations.CubicEaseOut);
			colorEasing = new ValueEasing (0f, 1f, 0.2f, EasingEquations.CubicEaseOut);
			// Crit is rolled once per beam phase, so a whole phase either crits or does not.
			// Example: chance 0.25 and factor 0.5 give 1.5 about a quarter of the time, and 1
			// otherwise.
			currentCritFactor = getCritFactor();
			beamActive = true;
		}

		private void onTargetDestructed(Destructible _destructible)
		{
			_destructible.ObjectReleased -= onTargetDestructed;
			enemy = null;
		}

		private void DeactivateLaser()
		{
			widthEasing = new ValueEasing (Width, 0f, 0.2f, EasingEquations.CubicEaseIn);
			colorEasing = new ValueEasing (1f, 0f, 0.2f, EasingEquations.CubicEaseIn);
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
			overridenCritChance = -1;
			overridenCritFactor = -1;
			currentCritFactor = 0;
		}

		private double getCritFactor()
		{
			double critChance = 0d;
			if (overridenCritChance >= 0d) {
				critChance = overridenCritChance;
			}

			if (UnityEngine.Random.value <= critChance) {
				double factor = 0d;
				if (overridenCritFactor >= 0d) {
					factor = overridenCritFactor;
				}

				return 1f + factor;
			} else {
				return 1d;
			}
		}

		public void Reset()
		{
			// Rays with different offsets switch phases at different times.
			timer = offset;
			lineRenderer.SetWidth(0f, 0f);
			widthEasing = null;
			colorEasing = null;
			state = State.Inactive;
			beamActive = false;
			damageTextTimer = 0f;
			accumulatedDamage = 0d;
		}
	}
}
