/*
 * Connects a pooled enemy object to the game's managers. Reset runs on each reuse: it registers
 * the enemy with EnemyManager, subscribes to its Destructible's Died event and turns the shield
 * off. onObjectReleased undoes the registration and the subscription. On death the enemy pays out
 * credits, counts the kill, spawns one random pooled explosion and returns itself to the pool.
 * Update keeps a smoothed velocity estimate, and the damage calls are scaled by DamageFactor and
 * passed on to the WeaponAggregator.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using aldetor.debug;
using aldetor.balancing;
using aldetor.ui;

namespace aldetor {
	[DisallowMultipleComponent, RequireComponent(typeof(Destructible), typeof(Prefetchable))]
	public class Enemy: MonoBehaviour, IPoolingAware, ISanityCheck, IPrefetchRequired {
		public Prefetchable Explosion;
		public List<Prefetchable> AdditionalExplosions = new List<Prefetchable>();
		/// <summary>
		/// Built once in Awake from Explosion plus every non-null entry of AdditionalExplosions; a
		/// death picks one entry uniformly at random.
		/// </summary>
		private List<Prefetchable> explosions = new List<Prefetchable>();
		public EnemyShield EnemyShield;

		private Destructible destructibleComp;
		/// <summary>
		/// Cleared by Reset so the first Update after reuse only records a position instead of
		/// measuring a jump from the previous life's position.
		/// </summary>
		private bool lastPositionValid = false;
		private Vector3 lastPosition;
		private Vector3 speed;
		private bool isPlayerTargetable = true;

		private WeaponAggregator weapons;
		private FadeableEnemy fadeableEnemy;

		public double HealthFactor = 1.0;
		public double CreditsFactor = 1.0;
		public double DamageFactor = 1.0;

		public bool IsPlayerTargetable { get { return isPlayerTargetable; } }

		public void SetPlayerTargetable(bool _isTargetable) {
			if (_isTargetable) {
				isPlayerTargetable = true;
			} else {
				isPlayerTargetable = false;
			}
		}

		public Destructible Destructible { get { return destructibleComp; } }
		public Vector3 Position { get { return destructibleComp.ColliderPosition; } }
		public Collider EnemyCollider { get { return destructibleComp.Collider; } }
		public Vector3 Speed { get { return speed; } }
		public bool IsSelectable { get { return destructibleComp.IsTargetable; } }

		/// <summary>
		/// Runs once per instance, not on each pool reuse, so the explosions list is never rebuilt.
		/// A FadeableEnemy is added when missing so FadeOut can always fade.
		/// </summary>
		private void Awake() {
			fadeableEnemy = GetComponent<FadeableEnemy>();
			if (fadeableEnemy == null) {
				fadeableEnemy = gameObject.AddComponent<FadeableEnemy>();
			}
			destructibleComp = GetComponent<Destructible>();
			weapons = GetComponent<WeaponAggregator>();
			if (Explosion != null) {
				explosions.Add(Explosion);
			}
			if (AdditionalExplosions.Count > 0) {
				for (int i = 0; i < AdditionalExplosions.Count; i++) {
					if (AdditionalExplosions[i] != null) {
						explosions.Add(AdditionalExplosions[i]);
					}
				}
			}
		}

		/// <summary>
		/// Does nothing without an assigned EnemyShield. Otherwise the shield is enabled, handed to
		/// Destructible, and set to switch itself off when its capacity runs out.
		/// </summary>
		public void ActivateShield() {
			if (EnemyShield != null) {
				EnemyShield.gameObject.SetActive(true);
				Destructible.AddShield(EnemyShield);
				EnemyShield.CapycityEnded += onEnemyShieldCapacityUsed;
			}
		}

		/// <summary>
		/// Unsubscribes first, so the next ActivateShield leaves exactly one handler attached.
		/// </summary>
		private void onEnemyShieldCapacityUsed() {
			EnemyShield.CapycityEnded -= onEnemyShieldCapacityUsed;
			DeactivateShield();
		}

		/// <summary>
		/// Destructible.RemoveShield runs even when no EnemyShield is assigned, so Reset always
		/// leaves the Destructible unshielded.
		/// </summary>
		public void DeactivateShield() {
			if (EnemyShield != null) {
				EnemyShield.gameObject.SetActive(false);
			}
			Destructible.RemoveShield();
		}

		/// <summary>
		/// Example: base health 100 with HealthFactor 1.5 sets max health to 150.
		/// </summary>
		public void SetBaseHealth(double _baseHealth) {
			destructibleComp.SetMaxHealth(_baseHealth * HealthFactor);
		}

		/// <summary>
		/// The callback runs before the object goes back to the pool. With a fader, both wait until
		/// the fade ends. RemoveEnemy runs at once either way, so the enemy stops being listed
		/// while it is still fading.
		/// </summary>
		public void FadeOut(Action _callback) {
			if (fadeableEnemy != null) {
				fadeableEnemy.FadeOut(() => {
					_callback.Invoke();
					PooledObjectManager.Instance.ReleaseObject(this.gameObject);
				});
			} else {
				_callback.Invoke();
				PooledObjectManager.Instance.ReleaseObject(this.gameObject);
			}
			EnemyManager.Instance.RemoveEnemy(this);
		}

		private void onEnemyDied(Destructible _destructible) {
			int sector = GameProgressManager.Instance.CurrentSector;
			double boostFactor = BoostManager.Instance.GetBoostedValue(BoostQueryType.CreditsDropLevel);
			// Example: sector credits 10, CreditsFactor 2 and boost value 1.5 give a reward of 30.
			double reward = SectorBalancing.Instance.GetEnemyCredits(sector) * CreditsFactor * boostFactor;
			InGameUIController.Instance.AddCreditText(transform.position, reward);
			WalletManager.Instance.AddCredits(reward);
			GameProgressManager.Instance.IncrementKilledEnemy(1);

			// Reset subscribes again on the next reuse, so each life gets one handler.
			_destructible.Died -= onEnemyDied;
			if (explosions.Count > 0) {
				// The integer overload excludes its upper bound, so the index stays within 0 to
				// Count minus 1.
				int explosionIdx = UnityEngine.Random.Range(0, explosions.Count);
				Prefetchable explosion = explosions[explosionIdx];
				PooledObjectManager.Instance.GetObject(explosion, Position, transform.rotation);
			}
			PooledObjectManager.Instance.ReleaseObject(this.gameObject);
		}

		/// <summary>
		/// Only tracked while the enemy is selectable. Each frame blends halfway toward the
		/// measured velocity; for example, moving 1 unit in 0.02 s measures 50, so a previous speed
		/// of 0 becomes 25.
		/// </summary>
		private void Update() {
			if (lastPositionValid && IsSelectable) {
				Vector3 offset = (transform.position - lastPosition);
				Vector3 newSpeed = offset / Time.deltaTime;
				speed = Vector3.Lerp(speed, newSpeed, 0.5f);
			}
			lastPosition = transform.position;
			lastPositionValid = true;
		}

		private void OnDisable() {
		}

		/// <summary>
		/// Pool release hook and the counterpart of Reset: it removes the Died handler and
		/// unregisters from EnemyManager.
		/// </summary>
		public void onObjectReleased(GameObject _releasedObject) {
			destructibleComp.Died -= onEnemyDied;
			EnemyManager.Instance.RemoveEnemy(this);
		}

		public void Reset() {
			isPlayerTargetable = true;
			lastPositionValid = false;
			speed = Vector3.zero;
			EnemyManager.Instance.AddEnemy(this);
			destructibleComp.Died += onEnemyDied;
			DeactivateShield();
		}

		/// <summary>
		/// Example: 40 damage with DamageFactor 0.5 passes 20 to the weapons. Without a
		/// WeaponAggregator the call does nothing.
		/// </summary>
		public void DistributeDamage(double _damage) {
			if (weapons) {
				weapons.DistributeDamage(_damage * DamageFactor);
			}
		}

		public void DistributeDPS(double _dps) {
			if (weapons) {
				weapons.DistributeDPS(_dps * DamageFactor);
			}
		}

		/// <summary>
		/// Checks every rule instead of stopping at the first failure, logging a warning for each
		/// one broken; the Rigidbody flags are only checked when a Rigidbody exists.
		/// </summary>
		public bool DoSanityCheck() {
			bool sane = true;
			if (gameObject.layer != LayerMask.NameToLayer("Enemy")) {
				Debug.LogWarning("Enemy Component should have Layer 'Enemy'.", this.gameObject);
				sane = false;
			}
			if (!gameObject.GetComponent<Destructible>()) {
				Debug.LogWarning("Enemy should have a Destructible Component.", this.gameObject);
				sane = false;
			}
			Rigidbody enemyRB = gameObject.GetComponent<Rigidbody>();
			if (!enemyRB) {
				Debug.LogWarning("Enemy should have a Rigidbody attached!", this.gameObject);
				sane = false;
			} else {
				if (!enemyRB.isKinematic) {
					Debug.LogWarning("RigidBody should be Kinematic!", this.gameObject);
					sane = false;
				}
				if (enemyRB.useGravity) {
					Debug.LogWarning("RigidBody should not use Gravity!", this.gameObject);
					sane = false;
				}
			}
			return sane;
		}

		/// <summary>
		/// Lists only the primary Explosion, with one instance; AdditionalExplosions are not
		/// included here.
		/// </summary>
		public PrefetchInfo[] RequiredPrefetchables {
			get {
				return new PrefetchInfo[] {
					new PrefetchInfo() {
						Prefab = Explosion,
						Count = 1
					}
				};
			}
		}
	}
}
