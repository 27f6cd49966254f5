/*
 * Player ship that picks a target, steers sideways toward it and keeps its weapons in step with
 * upgrades and boosts. Reset pushes the current missile, hull and machine-gun values into the
 * launcher, Destructible and machine gun, then subscribes to upgrade and boost events, and
 * onObjectReleased undoes those subscriptions for pooled reuse. Each frame, Update reselects the
 * nearest enemy when the current one becomes invalid, slides along x within ±maxRight, banks with
 * the movement and turns its nose toward a led aim point. On death, the ship spawns an explosion
 * and returns to the pool.
 */
using UnityEngine;
using System;

using aldetor.util;

namespace aldetor
{
	[RequireComponent(typeof(Destructible))]
	[DisallowMultipleComponent]
	public class PlayerShip : MonoBehaviour, IPoolingAware
	{
		/// <summary>
		/// Raised from Destructible's BeforeLethalDamage, so listeners can react before a killing
		/// hit lands.
		/// </summary>
		public event Action BeforeLethalPlayerDamage;

		public Transform ShipPartContainer;
		public Prefetchable Explosion;
		public MissileLauncher missileLauncher;
		public Weapon MachineGun;
		public Bomb_Bomb Bomb;
		public LaserStorm LaserStorm;
		private GameObject mgWeapon;

		public Prefetchable IonStorm;
		public Prefetchable Shield;

        public Destructible Destructible
        {
            get
            {
                return destructible;
            }
        }

		public MissileLauncher MissileLauncher
		{
			get
			{
				return missileLauncher;
			}
		}

        public bool IsAlive
        {
            get
            {
                return destructible.IsAlive;
            }
        }
        
        private CachedCamera cachedCamera = new CachedCamera();
		private Enemy selectedEnemy;
		private Vector3 velocity;
		/// <summary>
		/// Reference point for picking the nearest enemy, so a new target is sought near the last
		/// one.
		/// </summary>
		private Vector3 lastEnemyPosition;
		/// <summary>
		/// Fallback bound until Start replaces it with the x where the camera's view meets the
		/// ground.
		/// </summary>
		private float maxRight = 19.0f;

        private Destructible destructible;

		void Awake()
		{
			this.destructible = GetComponent<Destructible>();
		}
        
        public void SetInvincibleMode(bool _on)
        {
            destructible.SetInvincible(_on);
        }

		/// <summary>
		/// Unsubscribes everything Reset subscribed, Died too for a ship released alive, so a
		/// reused ship never gets duplicate handlers.
		/// </summary>
		public void onObjectReleased(GameObject _releasedObject)
		{
			ShipManager.Instance.ShipPropertyUpgraded -= onShipPropertyUpgraded;
			ShipManager.Instance.ShipBoostChanged -= onBoostsUpdated;
			BoostManager.Instance.BoostsUpdated -= onBoostsUpdated;

			this.transform.position = Vector3.zero;

			destructible.BeforeLethalDamage -= onBeforeLethalDamage;
			destructible.Died -= onPlayerDied;
		}

		void OnDestroy()
		{
			ShipManager.Instance.ShipPropertyUpgraded -= onShipPropertyUpgraded;
			ShipManager.Instance.ShipBoostChanged -= onBoostsUpdated;
			BoostManager.Instance.BoostsUpdated -= onBoostsUpdated;
		}

		/// <summary>
		/// Every property is applied once before subscribing, so a reused ship starts with current
		/// values instead of waiting for the next upgrade event.
		/// </summary>
		public void Reset()
		{
			lastEnemyPosition = Vector3.zero;

			onShipPropertyUpgraded(ShipPropertyType.Missile);
            onShipPropertyUpgraded(ShipPropertyType.Hull);
			onShipPropertyUpgraded(ShipPropertyType.MachineGun);
			onShipPropertyUpgraded(ShipPropertyType.Abilities);

			ShipManager.Instance.ShipPropertyUpgraded += onShipPropertyUpgraded;
			ShipManager.Instance.ShipBoostChanged += onBoostsUpdated;
			BoostManager.Instance.BoostsUpdated += onBoostsUpdated;

			destructible.Died += onPlayerDied;
			destructible.BeforeLethalDamage += onBeforeLethalDamage;
		}

		private void onBeforeLethalDamage(Destructible _destructible)
		{
			if (BeforeLethalPlayerDamage != null)
				BeforeLethalPlayerDamage();
		}

		/// <summary>
		/// A boost can change any of the four values, so all four are recomputed.
		/// </summary>
		private void onBoostsUpdated()
		{
			onShipPropertyUpgraded(ShipPropertyType.Missile);
			onShipPropertyUpgraded(ShipPropertyType.Hull);
			onShipPropertyUpgraded(ShipPropertyType.MachineGun);
			onShipPropertyUpgraded(ShipPropertyType.Abilities);
		}

		private void onPlayerDied(Destructible _destructible)
		{
			// Only these two are removed here; the remaining subscriptions are removed when the
			// pool calls onObjectReleased.
			ShipManager.Instance.ShipPropertyUpgraded -= onShipPropertyUpgraded;
			destructible.Died -= onPlayerDied;

			PooledObjectManager.Instance.GetObject(Explosion, this.transform.localPosition, this.transform.rotation);
			PooledObjectManager.Instance.ReleaseObject(this.gameObject);
		}

		/// <summary>
		/// Each matching branch reads the base value from ShipManager, applies boosts through
		/// BoostHelper and pushes the result into the component. Abilities has nothing to apply.
		/// </summary>
		private void onShipPropertyUpgraded(ShipPropertyType _shipPropertyType)
		{
			if (_shipPropertyType == ShipPropertyType.Missile 
				&& missileLauncher != null)
			{
				double shipMissileDamage = ShipManager.Instance.GetShipPropertyValue(ShipPropertyType.Missile);
				double missileDamage = BoostHelper.CalculateBoostedValue(shipMissileDamage, BoostQueryType.MissileDamage);
				missileLauncher.SetDamge(missileDamage);

				double critChance = BoostHelper.CalculateBoostedValue(missileLauncher.GetDefaultCritChance(), BoostQueryType.CritChance);
				double critfactor = BoostHelper.CalculateBoostedValue(missileLauncher.GetDefaultCritFactor(), BoostQueryType.CritFactor);

				missileLauncher.SetCritStats(critChance, critfactor);
				missileLauncher.SetBoostActive(aldetor.BoostManager.Instance.HasTemporaryBoost(aldetor.BoostQueryType.MissileDamage));
			}

			if (_shipPropertyType == ShipPropertyType.Hull) 
			{
                // The boosted hull value becomes the maximum health.
                double shipMissileDamage = ShipManager.Instance.GetShipPropertyValue(ShipPropertyType.Hull);
                double missileDamage = BoostHelper.CalculateBoostedValue(shipMissileDamage, BoostQueryType.Hull);
                destructible.SetMaxHealth(missileDamage);
			}

			if (_shipPropertyType == ShipPropertyType.MachineGun) 
			{
				// A locked machine gun is deactivated. An unlocked one gets rate of fire, DPS,
				// boost flag and crits, then is activated again.
				if (ShipManager.Instance.IsShipPropertyUnlocked(ShipPropertyType.MachineGun))
				{
					double defDamage = ShipManager.Instance.GetShipPropertyValue(ShipPropertyType.MachineGun);
					double damage = BoostHelper.CalculateBoostedValue(defDamage, BoostQueryType.MachineGunDamage);
					double rateofFire = BoostManager.Instance.GetBoostedValue(aldetor.BoostQueryType.MachineGunSpeed);

					bool boosted = BoostManager.Instance.HasTemporaryBoost(aldetor.BoostQueryType.MachineGunSpeed)
						|| BoostManager.Instance.HasTemporaryBoost(aldetor.BoostQueryType.MachineGunDamage);

					MachineGun.SetSpeedFactor(rateofFire);
					MachineGun.SetDPS(damage);
					MachineGun.SetBoost(boosted);

					double critChance = BoostHelper.CalculateBoostedValue(MachineGun.GetDefaultCritChance(), BoostQueryType.CritChance);
					double critfactor = BoostHelper.CalculateBoostedValue(MachineGun.GetDefaultCritFactor(), BoostQueryType.CritFactor);

					MachineGun.SetCritStats(critChance, critfactor);

					MachineGun.ActivateWeapon();
				}
				else
					MachineGun.DeactivateWeapon();
			}

			if (_shipPropertyType == ShipPropertyType.Abilities) 
			{
			}
		}

		void Start()
		{
			// Casts a ray through viewport point (0.75, 0) onto the y = 0 plane; the x of that hit
			// becomes the lateral limit used by Update.
			Ray _ray = cachedCamera.Main.ViewportPointToRay(new Vector3(0.75f, 0f,0f));
			Plane _newPlane = new Plane(Vector3.up, Vector3.zero);
			float _distToForwardPlane = 0;
			_newPlane.Raycast(_ray, out _distToForwardPlane);
			Vector3 _maxRunPos = _ray.GetPoint(_distToForwardPlane);

			this.maxRight = _maxRunPos.x;
		}

		public void SetMGWeapon(GameObject _obj)
		{
			// The previous gun object goes back to the pool before the new one is parented without
			// keeping its world position.
			if(this.mgWeapon != null)
			{
				PooledObjectManager.Instance.ReleaseObject(this.mgWeapon);
				this.mgWeapon = null;
			}

			_obj.transform.SetParent(this.transform, false);
			this.mgWeapon = _obj;
		}

		public void DeactivatWeapons()
		{
			if (MachineGun != null)
			{
				// GetComponentsInChildren also returns a Weapon on MachineGun itself, so that one
				// is included.
				Weapon[] _weapon = MachineGun.GetComponentsInChildren<Weapon>();
				for (int i = 0; i < _weapon.Length; i++)
				{
					_weapon[i].DeactivateWeapon();
				}
			}
		}

		public void ActivateWeapons()
		{
			if(MachineGun != null 
				&& ShipManager.Instance.IsShipPropertyUnlocked(ShipPropertyType.MachineGun))
			{
				Weapon[] _weapon = MachineGun.GetComponentsInChildren<Weapon>();
				for (int i = 0; i < _weapon.Length; i++)
				{
					_weapon[i].ActivateWeapon();
				}
			}
		}

		void Update()
		{
			// Retargets when the enemy is gone, unselectable, not targetable, inactive or off
			// screen.
			if (this.selectedEnemy == null || !this.selectedEnemy.IsSelectable || !this.selectedEnemy.IsPlayerTargetable || !this.selectedEnemy.gameObject.activeInHierarchy
				|| !GameUtil.IsVisible(cachedCamera.Main, this.selectedEnemy.Position))
			{
				this.selectedEnemy = EnemyManager.Instance.GetNearestEnemy(this.lastEnemyPosition);
				if (this.selectedEnemy != null)
				{
					Destructible _destructible = this.selectedEnemy.GetComponent<Destructible>();
					MachineGun.SetTarget(_destructible);
				}
			}

			Quaternion _enemyRotation = Quaternion.identity;
			Vector3 _horPos = Vector3.zero;
			if (this.selectedEnemy)
			{
				this.lastEnemyPosition = this.selectedEnemy.Position;
				_horPos = new Vector3(Mathf.Clamp(this.selectedEnemy.Position.x, -this.maxRight, this.maxRight), 0.0f, 0.0f);

				//lead ennemy
				Vector3 _dist = this.selectedEnemy.Position - this.transform.position;
				float _sqrMag = _dist.magnitude;
				// Lead time is distance divided by 60: an enemy 30 units away gives 0.5 s, so the
				// aim goes to position + Speed × 0.5.
				float _timeToImpact = _sqrMag / 60.0f;
				Vector3 _predictedPos = this.selectedEnemy.Position + (this.selectedEnemy.Speed * _timeToImpact);
				Vector3 _targetDir = (_predictedPos - this.transform.position).normalized;

				_enemyRotation = Quaternion.FromToRotation(Vector3.forward, _targetDir);
				// Caps the aim at 45 degrees from straight ahead.
				_enemyRotation = Quaternion.RotateTowards(Quaternion.identity, _enemyRotation, 45.0f);
			}

            Vector3 _lastPos = this.transform.position;

			// Moves toward the target's clamped x with a 0.3 s smooth time and a speed cap of 10.
			// With no target, the ship drifts back to the origin.
			this.transform.position = Vector3.SmoothDamp(this.transform.position, _horPos, ref velocity, 0.3f, 10.0f, TimeManager.DeltaTime);

			Vector3 _posdiff = _horPos - _lastPos;
			float _xRot = 0.0f;
			float _zRot = 0.0f;

			// The offset toward the goal is clamped to ±0.4 and scaled to ±1, so 0.2 to the right
			// gives 0.5 and the ship rolls -10 degrees. Offsets under 0.01 give no tilt.
			float _posDiffXInPercent = Mathf.Clamp(_posdiff.x, -0.4f, 0.4f) / 0.4f;
			float _posDiffZInPercent = Mathf.Clamp(_posdiff.z, -0.4f, 0.4f) / 0.4f;

			if(_posdiff.x > 0.01f){
				_zRot = -20.0f * _posDiffXInPercent;
			}
			else if(_posdiff.x < -0.01f)
			{
				_zRot = -20.0f * _posDiffXInPercent;
			}

			if (_posdiff.z > 0.01f)
			{
				_xRot = 5.0f * _posDiffZInPercent;
			}
			else if (_posdiff.z < -0.01f)
			{
				_xRot = 5.0f * _posDiffZInPercent;
			}

			// Turns at most 2000 degrees per second toward bank plus aim, then a Slerp by 4 ×
			// delta time smooths the result further.
			Quaternion _rot = Quaternion.RotateTowards(this.transform.rotation, Quaternion.Euler(new Vector3(_xRot, 0.0f, _zRot)) * _enemyRotation, 2000.0f * TimeManager.DeltaTime);

			this.transform.rotation = Quaternion.Slerp(this.transform.rotation, _rot, 4.0f * TimeManager.DeltaTime);

			Vector3 _dir = this.transform.rotation * Vector3.forward;
			// Nudges x by the nose's sideways direction, clamps it to ±maxRight and blends it in
			// by delta time, so aiming also pulls the ship a little.
			Vector3 _windowShift = this.transform.position + Vector3.right * _dir.x * TimeManager.DeltaTime;
			Vector3 _alignedPos = new Vector3(Mathf.Clamp(_windowShift.x, -this.maxRight, this.maxRight), _windowShift.y, _windowShift.z);
			this.transform.position = Vector3.Lerp(this.transform.position, _alignedPos, TimeManager.DeltaTime);
		}
        
	}
}
