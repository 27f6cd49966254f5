/*
 * Fires projectiles in timed bursts: after StartDelay it launches MagazineSize bullets spaced
 * BurstDelay apart, then waits a reload time divided by the speed factor before starting the next
 * burst. Update advances one shared elapsedTime through these phases and calls launchBullet for
 * each shot. Each bullet is a pooled object that gets damage (possibly multiplied by a crit roll),
 * speed, a two-point start path bent by rotating ControlPoints, and a target. On the Enemy layer
 * the weapon aims at the player ship and must first get its damage accepted by the command-group
 * budget; otherwise it prefers a target set from outside and falls back to the nearest enemy. The
 * pooling callbacks clear crit overrides, speed factor, boost and timer state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using aldetor;
using aldetor.util;


namespace aldetor
{
	public class BurstProjectileWeapon : Weapon, IPrefetchRequired, IPoolingAware
	{
		/// <summary>
		/// Copied into weaponType in Awake; the WeaponType property reports it, and launchBullet
		/// passes it when registering future damage on a target.
		/// </summary>
		public WeaponType DefaultWeaponType = WeaponType.Projectile;
		public bool PlaySound = false;
		public List<AudioClip> Sound = new List<AudioClip>();
		private AudioSource audioSource;

		public Prefetchable Projectile;
		public Prefetchable BoostedProjectile;
		public float BulletSpeed = 10f;
		public float LifeTime = 5f;

		// Crit
		public double BaseCritChance = 0.0;
		public double BaseCritFactor = 0.0;
		/// <summary>
		/// -1 means no override; getCritFactor uses an override only when it is zero or greater.
		/// </summary>
		private double overridenCritChance = -1;
		private double overridenCritFactor = -1;

		// Burst
		private double damage = 0.01f;
		/// <summary>
		/// Seconds between bullets of a burst; the first bullet of a burst also waits this long,
		/// because Update only fires once elapsedTime reaches it.
		/// </summary>
		public float BurstDelay = 0.1f;
		public int MagazineSize = 5;
		public float ReloadTime = 2f;
		public float StartDelay = 0f;

		public bool SearchNewTargetAllowed = true;

		public bool TargetPlayer = false;

		public List<Vector3> ControlPoints;
		/// <summary>
		/// Advances by one per bullet and wraps, so consecutive bullets start along different
		/// control points.
		/// </summary>
		private int lastControlPointIdx = 0;

		// data
		private WeaponType weaponType;

		// State
		private bool burstActive;
		private int firedBullets;
		private float elapsedTime = 0f;
		private bool mainStateActive = false;
		/// <summary>
		/// True from the end of a burst until the reload time has elapsed.
		/// </summary>
		private bool isWaiting = false;
		private bool forcedDeactivated = false;
		private float forcedDeactivationDuration;

		private bool targetsPlayer;

		public event Action<BurstProjectileWeapon> BurstCompleted;

		private Destructible nextTarget = null;

		private bool isBoosted;

		private double speedFactor = 1;

		private bool active = true;

		/// <summary>
		/// Example: ReloadTime 2 with speedFactor 2 gives 1 second; a factor of 0 gives an infinite
		/// time, so the reload never completes.
		/// </summary>
		private float getEffectiveReloadTime()
		{
			return ReloadTime / (float)speedFactor;
		}

		public WeaponType WeaponType
		{
			get
			{
				return weaponType;
			}
		}

		/// <summary>
		/// Restarts the StartDelay, burst and reload cycle, but leaves active, boost, the preferred
		/// target and the control point index untouched.
		/// </summary>
		private void resetWeapon()
		{
			burstActive = false;
			firedBullets = 0;
			elapsedTime = 0f;
			mainStateActive = false;
			isWaiting = false;
		}

		private void Awake()
		{
			weaponType = DefaultWeaponType;
		}

		private void OnEnable()
		{
			// Weapons on the Enemy layer shoot at the player, which also switches on the
			// command-group damage checks in launchBullet.
			targetsPlayer = this.gameObject.layer == LayerMask.NameToLayer("Enemy");
			resetWeapon();
		}

		/// <summary>
		/// Only starts a burst; Update fires the bullets, continuing from the current firedBullets
		/// count.
		/// </summary>
		public void Shoot()
		{
			burstActive = true;
		}

		/// <summary>
		/// Update spends the whole duration counting down and skips all firing; the reset makes the
		/// cycle begin again from StartDelay once it ends.
		/// </summary>
		public void ForceDeactive(float _seconds)
		{
			forcedDeactivated = true;
			forcedDeactivationDuration = _seconds;

			resetWeapon();

			active = true;
		}

		private void launchBullet()
		{
			// command group damage constraint check
			if (targetsPlayer && (!CommandGroupManager.Instance.IsDamageAllowedForGroup(damage)))
			{
				// No bullet is launched here, but Update still counts this shot toward the
				// magazine.
				return;
			}

			if (targetsPlayer)
			{
				CommandGroupManager.Instance.CommitDamage(damage);
			}

			Prefetchable prefab = Projectile;
			if (isBoosted)
			{
				prefab = BoostedProjectile;
			}

			GameObject obj = PooledObjectManager.Instance.GetObject(prefab, transform.position, Quaternion.identity);

			MissileProjectile msl = obj.GetComponent<MissileProjectile>();

			// crit?
			double mCritFactor = getCritFactor();
			// Example: damage 10 with a crit factor of 1.5 gives 15, flagged as a crit because the
			// factor exceeds 1.
			msl.SetDamage(damage * mCritFactor, mCritFactor > 1);

			msl.SetSpeed(BulletSpeed);

			List<Vector3> path = new List<Vector3>();
			path.Add(transform.position);

			// Without control points the path points one unit straight ahead in the weapon's
			// facing.
			Vector3 secondPoint = transform.position + transform.rotation * Vector3.forward;

			if (ControlPoints.Count > 0)
			{
				// The control point is a local offset, rotated by the weapon's rotation and added
				// to its position.
				secondPoint = transform.position + transform.rotation * ControlPoints[lastControlPointIdx];
			}

			path.Add(secondPoint);

			msl.SetStartPath(path);

			// If no player ship exists, an enemy-layer weapon falls through to the enemy search
			// below.
			if (targetsPlayer && ShipManager.Instance.PlayerShip != null)
			{
				msl.SetTarget(ShipManager.Instance.PlayerShip.Destructible, false);
			}
			else
			{
				// evaluate target
				Destructible target = null;
				if (nextTarget != null)
				{
					// A preferred target is kept for later bullets while it stays targetable and
					// is forgotten once it is not.
					if (nextTarget.IsTargetable)
					{
						target = nextTarget;
					}
					else
					{
						nextTarget = null;
					}
				}

				if (target == null)
				{
					Enemy enemy = EnemyManager.Instance.GetNearestEnemy(transform.position);
					if (enemy)
					{
						target = enemy.GetComponent<Destructible>();
					}
				}
			
				if (target != null)
				{
					// Registers the expected hit on the target before the projectile reaches it,
					// tagged with this weapon's type.
					target.AddFutureDamage(msl.Damage, this.WeaponType);
					msl.SetTarget(target, SearchNewTargetAllowed);
				}

				msl.SetSearchNewTarget(SearchNewTargetAllowed);
			}

			// update controlpoint
			lastControlPointIdx++;
			// With no control points the index simply stays at 0.
			if (lastControlPointIdx >= ControlPoints.Count)
			{
				lastControlPointIdx = 0;
			}
		}

		/// <summary>
		/// Example with StartDelay 0, BurstDelay 0.1, MagazineSize 5 and reload 2: bullets leave at
		/// about 0.1, 0.2 … 0.5 seconds, then two seconds later the next burst begins. Leftover
		/// time is kept by subtracting rather than zeroing, and at most one bullet fires per frame.
		/// </summary>
		private void Update()
		{
			float dt = TimeManager.DeltaTime;

			if (forcedDeactivated)
			{
				forcedDeactivationDuration -= dt;
				if (forcedDeactivationDuration <= 0)
				{
					forcedDeactivated = false;
				}

				return;
			}

			elapsedTime += dt;

			// Runs once per reset, since mainStateActive stays true until resetWeapon clears it.
			if (active && !mainStateActive && elapsedTime >= StartDelay)
			{
				elapsedTime -= StartDelay;

				// maintain state -> fire!
				mainStateActive = true;
				isWaiting = false;
				firedBullets = 0;

				burstActive = true;
			}

			if (active && mainStateActive && isWaiting && elapsedTime >= getEffectiveReloadTime())
			{
				elapsedTime -= getEffectiveReloadTime();

				isWaiting = false;
				burstActive = true;
				firedBullets = 0;
			}

			if (burstActive && elapsedTime >= BurstDelay) {
				elapsedTime -= BurstDelay;

				// With a MagazineSize of 0 nothing fires, but the check below still ends the burst
				// and raises BurstCompleted.
				if (MagazineSize > 0)
				{
					launchBullet();
					firedBullets += 1;
				}
				if (firedBullets >= MagazineSize)
				{
					burstActive = false;
					firedBullets = 0;
					isWaiting = true;
					if (BurstCompleted != null)
					{
						BurstCompleted(this);
					}
				}
			}
        }

		/// <summary>
		/// Example: chance 0.25 with factor 0.5 returns 1.5 on about a quarter of calls and 1
		/// otherwise.
		/// </summary>
		private double getCritFactor()
		{
			double mCritChance = BaseCritChance;
			if (overridenCritChance >= 0)
			{
				mCritChance = overridenCritChance;
			}

			if (UnityEngine.Random.value <= mCritChance)
			{
				double mCritFactor = BaseCritFactor;
				if (overridenCritFactor >= 0)
				{
					mCritFactor = overridenCritFactor;
				}
				return 1 + mCritFactor;
			}
			return 1;
		}

		/// <summary>
		/// Passing negative values makes getCritFactor fall back to BaseCritChance and
		/// BaseCritFactor.
		/// </summary>
		public override void SetCritStats(double _chance, double _factor)
		{
			overridenCritChance = _chance;
			overridenCritFactor = _factor;
		}

		public override void SetBoost(bool _val)
		{
			isBoosted = _val;
		}

		/// <summary>
		/// Reactivation goes through resetWeapon, so firing resumes only after StartDelay.
		/// </summary>
		public override void ActivateWeapon()
		{
			if (!active)
			{
				resetWeapon();
				active = true;
			}
		}

		/// <summary>
		/// Firing stops because the start and reload checks in Update require active, while the
		/// forced-deactivation countdown keeps running.
		/// </summary>
		public override void DeactivateWeapon()
		{
			if (active)
			{
				active = false;
				burstActive = false;
			}
		}

		/// <summary>
		/// Asks the pool for MagazineSize*30 of each projectile type, boosted or not.
		/// </summary>
		public PrefetchInfo[] RequiredPrefetchables
		{
			get
			{
				return new PrefetchInfo[]
				{
					new PrefetchInfo { Prefab = Projectile, Count = MagazineSize*30 },
					new PrefetchInfo { Prefab = BoostedProjectile, Count = MagazineSize*30 },
				};
			}
		}

		public override void SetSpeedFactor(double _speedFactor)
		{
			speedFactor = _speedFactor;
		}

		public override void SetDamage(double _damage)
		{
			damage = _damage;
		}

		/// <summary>
		/// Example: ReloadTime 2, MagazineSize 5, BurstDelay 0.1 gives a 2.5 s cycle and 2 bullets
		/// per second, so a DPS of 20 sets 10 damage per bullet. It uses the unscaled ReloadTime
		/// and ignores StartDelay and crits.
		/// </summary>
		public override void SetDPS(double _dps)
		{
			float burstReloadCycle = ReloadTime + (MagazineSize * BurstDelay);
			int numProjectiles = MagazineSize;
			float ratePerGameSecond = ((float)numProjectiles) / burstReloadCycle;

			damage = _dps / ratePerGameSecond;
		}

		/// <summary>
		/// Only stores a preference; launchBullet uses it for bullets not aimed at the player,
		/// while it stays targetable.
		/// </summary>
		public override void SetTarget(Destructible _target)
		{
			nextTarget = _target;
		}

		public override double GetDefaultCritChance()
		{
			return BaseCritChance;
		}

		public override double GetDefaultCritFactor()
		{
			return BaseCritFactor;
		}

		public void onObjectReleased(GameObject _releasedObject)
		{
			// reset all these values
			speedFactor = 1;
			overridenCritChance = -1;
			overridenCritFactor = -1;
		}

		/// <summary>
		/// Clears the boost and the firing cycle; crit overrides and speed factor are reset in
		/// onObjectReleased instead.
		/// </summary>
		public void Reset()
		{
			isBoosted = false;
			resetWeapon();
		}
	}
}
