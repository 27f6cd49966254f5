/*
 * Renders and applies one damage beam as a pooled LineRenderer. Activate and Deactivate ease the
 * line width and brightness in or out over 0.2 seconds through a four-value state, and a
 * Deactivate requested during fade-in is deferred until fade-in ends. While the beam is on, each
 * frame a ray cast along the object's forward axis against the Enemy or Player layer damages every
 * Destructible hit by damage times frame time, so damage is a per-second rate. Aim comes from a
 * Destructible target or the player ship, using the direction from the target point when one is
 * set, and in Follow mode turns toward it at up to 90 degrees per second.
 */
using aldetor;
using aldetor.util;
using UnityEngine;

namespace aldetor
{
	[RequireComponent(typeof(LineRenderer), typeof(Prefetchable))]
	public class LaserRay : MonoBehaviour, IPoolingAware
	{
		/// <summary>
		/// Texture offset scrolled per second, giving the beam its moving look.
		/// </summary>
		public Vector2 Speed;
		
		/// <summary>
		/// Peak width that Activate eases toward; it must be set before Activate.
		/// </summary>
		private float width;

		private double damage;
		private bool isCrit = false;

		public enum TargetMode
		{
			Static,
			Follow,
		};

		public enum LaserTargetType
		{
			Enemy,
			Player,
		}

		private TargetMode targetMode;
		private LaserTargetType targetType;

		public Destructible Target
		{
			get
			{
				return enemy;
			}
		}

		private Destructible enemy;

		/// <summary>
		/// When set, aim directions are measured from targetPoint instead of this object's
		/// position, though the rotation is still applied to this object.
		/// </summary>
		private bool useTargetPoint;
		private Transform targetPoint;
		public void UseTargetPoint(Transform _transform)
		{
			if (_transform != null)
			{
				useTargetPoint = true;
				targetPoint = _transform;
			}
			else
			{
				useTargetPoint = false;
				targetPoint = null;
			}
		}

		private LineRenderer lineRenderer;
		private Material mat;

		private ValueEasing widthEasing;
		private ValueEasing colorEasing;
		
		private bool beamActive = false;

		public void SetDamage(double _damage, bool _isCrit)
		{
			damage = _damage;
			isCrit = _isCrit;
		}

		public void SetWidth(float _width)
		{
			width = _width;
		}

		public void SetTargetMode(TargetMode _mode)
		{
			targetMode = _mode;
		}

		public void SetTargetType(LaserTargetType _targetType)
		{
			targetType = _targetType;
		}

		/// <summary>
		/// Moves the Died subscription to the new target and snaps the rotation at once, without
		/// smoothing.
		/// </summary>
		public void SetTarget(Destructible _target)
		{
			if (enemy != null)
			{
				enemy.Died -= onTargetDied;
			}

			enemy = _target;
			enemy.Died += onTargetDied;

			Quaternion target_rot;
			if (useTargetPoint)
			{
				target_rot = Quaternion.LookRotation(enemy.transform.position - targetPoint.position, Vector3.up);
			}
			else
			{
				target_rot = Quaternion.LookRotation(enemy.transform.position - transform.position, Vector3.up);
			}
			transform.rotation = target_rot;
		}

		private void onTargetDied(Destructible _destructible)
		{
			if (enemy != null)
			{
				enemy.Died -= onTargetDied;
			}
			enemy = null;
		}

		/// <summary>
		/// Clears any deferred shutdown and aims immediately, unsmoothed.
		/// </summary>
		public void Activate()
		{
			scheduledDeactivate = false;
			state = State.PendingActive;
			widthEasing = new ValueEasing(0f, width, 0.2f, EasingEquations.CubicEaseOut);
			colorEasing = new ValueEasing(0f, 1f, 0.2f, EasingEquations.CubicEaseOut);
			beamActive = true;

			retarget(false);
		}

		/// <summary>
		/// Set when Deactivate arrives during fade-in; Update calls Deactivate again once fade-in
		/// ends.
		/// </summary>
		private bool scheduledDeactivate = false;

		/// <summary>
		/// Calls in the Inactive or PendingShutdown state change nothing, and during fade-in the
		/// beam keeps dealing damage until the deferred shutdown runs.
		/// </summary>
		public void Deactivate()
		{
			if (state == State.PendingActive)
			{
				scheduledDeactivate = true;
			}

			if (state == State.Active)
			{
				widthEasing = new ValueEasing(width, 0f, 0.2f, EasingEquations.CubicEaseIn);
				colorEasing = new ValueEasing(1f, 0f, 0.2f, EasingEquations.CubicEaseIn);
				state = State.PendingShutdown;
				beamActive = false;
			}
		}

		private void Awake()
		{
			lineRenderer = GetComponent<LineRenderer>();

			// Each ray works on its own material copy, so scrolling and color changes stay on this
			// ray.
			mat = new Material(lineRenderer.material);
			lineRenderer.material = mat;
		}

		public enum State
		{
			Inactive,
			Active,
			PendingActive,
			PendingShutdown,
		}

		private State state = State.Inactive;

		private void Update()
		{
			// Pooled targets can be disabled without dying, so the reference and its Died handler
			// are dropped here.
			if (enemy != null && !enemy.gameObject.activeInHierarchy)
			{
				enemy.Died -= onTargetDied;
				enemy = null;
			}

			// The target cleanup above runs even when the ray is inactive.
			if (state == State.Inactive)
			{
				return;
			}

			float dt = TimeManager.DeltaTime;

			mat.mainTextureOffset += (dt * Speed);

			if (widthEasing != null)
			{
				widthEasing.Increase(dt);
				lineRenderer.SetWidth(widthEasing.Current, widthEasing.Current);

				if (widthEasing.EndReached)
				{
					widthEasing = null;
				}
			}

			if (colorEasing != null)
			{
				colorEasing.Increase(dt);
				lineRenderer.SetColors(Color.white * colorEasing.Current, Color.white * colorEasing.Current);

				// State changes are keyed to the color easing, which has the same 0.2 second
				// length as the width easing.
				if (colorEasing.EndReached)
				{
					colorEasing = null;

					if (state == State.PendingActive)
					{
						state = State.Active;

						if (scheduledDeactivate)
						{
							scheduledDeactivate = false;
							Deactivate();
						}
					}
					else if (state == State.PendingShutdown)
					{
						// Becomes Inactive only if no Activate has switched the beam back on
						// during fade-out.
						if (!beamActive)
						{
							state = State.Inactive;
						}
					}
				}
			}

			// Example: damage 30 per second with a 0.02 second frame deals 0.6 to each hit.
			double actualDamage = damage * TimeManager.DeltaTime;

			if (beamActive)
			{
				Ray ray = new Ray(transform.position, transform.rotation * Vector3.forward);
				int layerMask = 1 << LayerMask.NameToLayer("Enemy");

				if (targetType == LaserTargetType.Player)
				{
					layerMask = 1 << LayerMask.NameToLayer("Player");
				}

				// Every collider along a very long ray is returned, so the beam hits all targets
				// in line, not just the first.
				RaycastHit[] hits = Physics.RaycastAll(ray, (float) 1E8, layerMask);

				foreach (RaycastHit hit in hits)
				{
					Destructible destr = hit.collider.gameObject.GetComponentInParent<Destructible>();
					if (destr != null)
					{
						destr.AddDamage(actualDamage, WeaponType.Laser, false, isCrit);
					}
				}
			}

			if (targetMode == TargetMode.Follow)
			{
				retarget(true);
			}
		}

		/// <summary>
		/// With no enemy target in Enemy mode, or no player ship in Player mode, the rotation is
		/// left as it is.
		/// </summary>
		private void retarget(bool _smoothed)
		{
			bool foundTarget = false;
			Vector3 targetPosition = Vector3.zero;

			if (targetType == LaserTargetType.Enemy && enemy != null)
			{
				targetPosition = enemy.ColliderPosition;
				foundTarget = true;
			}

			if (targetType == LaserTargetType.Player && ShipManager.Instance.PlayerShip != null)
			{
				targetPosition = ShipManager.Instance.PlayerShip.Destructible.ColliderPosition;
				foundTarget = true;
			}

			if (foundTarget)
			{
				Quaternion target_rot;
				if (useTargetPoint)
				{
					target_rot = Quaternion.LookRotation(targetPosition - targetPoint.position, Vector3.up);
				}
				else
				{
					target_rot = Quaternion.LookRotation(targetPosition - transform.position, Vector3.up);
				}

				if (_smoothed)
				{
					transform.rotation = Quaternion.RotateTowards(transform.rotation, target_rot, 90.0f * TimeManager.DeltaTime);
				}
				else
				{
					transform.rotation = target_rot;
				}
			}
		}

		/// <summary>
		/// Clears the crit flag, hides the line and unsubscribes from the target's Died event.
		/// </summary>
		public void onObjectReleased(GameObject _releasedObject)
		{
			isCrit = false;
			lineRenderer.SetWidth(0.0f, 0.0f);

			if (enemy != null)
			{
				enemy.Died -= onTargetDied;
			}
		}

		/// <summary>
		/// Cuts any fade short and leaves the ray hidden and Inactive.
		/// </summary>
		public void Reset()
		{
			lineRenderer.SetWidth(0.0f, 0.0f);

			widthEasing = null;
			colorEasing = null;
			state = State.Inactive;
			beamActive = false;
		}
	}
}
