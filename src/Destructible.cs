using System;
using UnityEngine;
using aldetor.ui;
using aldetor.debug;

namespace aldetor {

    /// <summary>
    /// Tracks health as damage taken, plus pending future damage, an optional shield, regeneration
    /// and batched laser damage text.
    /// </summary>
    [DisallowMultipleComponent]
    public class Destructible: MonoBehaviour, IDamageable, IPoolingAware, ISanityCheck {

        public event Action<Destructible> ObjectReleased;
        
        /// <summary>
        /// Called, when health reaches 0.
        /// </summary>
        public event Action<Destructible> Died;

        /// <summary>
        /// Called, before damage is applied that will bring health to 0.
        /// </summary>
        public event Action<Destructible> BeforeLethalDamage;
        
        public event Action<IShield, bool> ShieldStatusChanged;
        
        /// <summary>
        /// Called, everytime the Destructible receives any non-zero damage at all.
        /// </summary>
        public event Action DamageReceived;

        /// <summary>
        /// added, because it is used quite frequently. This avoid too many GC allocs like Collider has one.
        /// </summary>
        public Vector3 ColliderPosition {

            // Used for damage text positions, so the text appears at the deferred collider when
            // one is set.
            get {

                if ( DeferredCollider != null ) {

                    return DeferredCollider.transform.position;
                }

                return transform.position;
            }
        }


        /// <summary>
        /// Contains any Collider information suitable for Damageables.
        /// </summary>
        public Collider Collider {

            get {

                // While a shield is up, hits go to the shield's collider.
                if ( shield != null ) {

                    return shield.GetCollider();
                }

                if ( DeferredCollider != null ) {

                    return DeferredCollider;
                }

                return colliderObj;
            }
        }

        /// <summary>
        /// The maximum amount of health.
        /// </summary>
        private double maxHealth = 200;

        /// <summary>
        /// Whether the object should regenerate its health.
        /// </summary>
        public bool Regenerate = false;

        /// <summary>
        /// Interval in seconds to regain health with.
        /// </summary>
        public float RegenerationInervall = 0;

        /// <summary>
        /// Percentage of total health to regain every RegenerationInervall seconds.
        /// </summary>
        public float RegenerationPercentage = 0;

        /// <summary>
        /// Speed at which regeneration is performed.
        /// Percentage of total health per second.
        /// </summary>
        private double regenPercentagePerSecond = 0.2;

        /// <summary>
        /// Whether the object is alive, or destroyed.
        /// </summary>
        private bool alive = true;

        /// <summary>
        /// An explicitly deferred collider instead of the objects outer most collider.
        /// Useful when having a number of children colliders that should serve as a single damage area.
        /// </summary>
        public Collider DeferredCollider;

        /// <summary>
        /// Indicates if the object should display a big or small health bar.
        /// </summary>
        public bool BigHealthBar;

        private Collider colliderObj;

		/// <summary>
		/// Health is kept as damage taken; health is maxHealth minus damage.
		/// </summary>
		private double damage = 0;

		/// <summary>
		/// Damage already on its way, such as projectiles in flight, so IsTargetable can skip
		/// targets that will die anyway; Update clears it after 2 seconds with no new future
		/// damage.
		/// </summary>
		private double futureDamage = 0;
		private float timeSinceLastFutureDamage = 0f;

		private bool isInvincible = false;

		private double accumulatedDamage = 0;
		private bool containsAccumulatedCrit = false;
		private float damageTimer = 0f;

        /// <summary>
        /// The timer value to track regeneration time passed.
        /// </summary>
        public float regenerationTimer = 0;
		
		private IShield shield = null;
		
		private void Awake() {
			
			colliderObj = GetComponent<Collider>();
		}
		
		
		/// <summary>
		/// Shield capacity is sized from maxHealth, so call SetMaxHealth first.
		/// </summary>
		public void AddShield( IShield _shield ) {
				
			shield = _shield;
			shield.SetCapacityByHealth( maxHealth );
			
			if ( ShieldStatusChanged != null ) {
				ShieldStatusChanged.Invoke( shield, true );
			}
		}
		
		public void RemoveShield() {
			
			if ( shield != null ) {

				if ( ShieldStatusChanged != null ) {
					ShieldStatusChanged.Invoke( shield, false );
				}

				shield = null;
			}
		}
		
		
		/// <summary>
		/// Does not change damage, so a smaller maximum can leave damage at or above it without
		/// Died firing until the next hit.
		/// </summary>
		public void SetMaxHealth( double _maxHealth ) {

            maxHealth = _maxHealth;
        }
        
		public void RestoreHealth( float _val = 1 ) {
			
			// Its result is overwritten below, so any call heals fully and clears future damage;
			// alive is not set back.
			damage = Math.Max( 0, ( damage - ( maxHealth * _val ) ) );
			
			damage = 0;
			futureDamage = 0;
		}

        public void SelfDestruct() {

            // Full max health as damage; it is ignored while invincible or dead, and a shield may
            // soak part of it.
            AddDamage( maxHealth, WeaponType.SelfDestruct, false, false );
        }

		/// <summary>
		/// Contains whether the object is alive and can be targeted.
		/// </summary>
		public bool IsTargetable {

			get {

				// False once damage plus future damage reaches the maximum, so other attackers
				// pick a new target before the hit lands.
				return ( damage + futureDamage ) < maxHealth && gameObject.activeInHierarchy == true;
			}
		}
		
		public bool IsAlive {
			
			get {
				return alive;
			}
		}
        
		public bool IsLethalDamage( double _damage ) {
			
			double actualDamage = _damage;
			
			if ( shield != null ) {
				
				// Asks the shield what would pass through without using its capacity.
				actualDamage = shield.TestUseCapacity( _damage );
			}
			
			return ( damage + actualDamage ) >= maxHealth;
		}

		/// <summary>
		/// Contains the current health relative to the maximum health.
		/// Ranges from 0 ( fully damaged ) to 1 ( fully healthy ).
		/// </summary>
		public float HealthPercentage {
            get {
                // Not clamped: damage can pass maxHealth, so this can go below 0; maxHealth 200
                // with damage 250 gives -0.25.
                return 1f - (float)( damage / maxHealth );
            }
		}

        public double UnclampedHealth {
            get {
                return maxHealth - damage - futureDamage;
            }
        }

		public void AddFutureDamage( double _damage, WeaponType _weaponType ) {

			futureDamage += _damage;

			timeSinceLastFutureDamage = 0f;
		}
		
		/// <summary>
		/// Clamped at 0 so hits from untracked shots cannot make it negative.
		/// </summary>
		public void ReduceFutureDamage( double _damage ) {

			futureDamage = Math.Max( 0, futureDamage - _damage );
		}

        public void SetInvincible( bool _on ) {
            
            isInvincible = _on;
        }

		/// <summary>
		/// Adds damage to the object.
		/// </summary>
		/// <param name="_damage">The damage to add.</param>
		public void AddDamage( double _damage, WeaponType _weaponType, bool _reduceFutureDamage, bool _isCrit ) {
			
			// Done before the alive check, so a shot that hits a dead or invincible object still
			// clears its pending damage.
			if ( _reduceFutureDamage ) {
				ReduceFutureDamage( _damage );
			}

            if ( !alive || isInvincible ) {

                return;
            }

			// Warns listeners before the damage lands, so they can make the object invincible or
			// handle the death first.
			if ( IsLethalDamage( _damage ) ) {
				
				if ( BeforeLethalDamage != null ) {
					BeforeLethalDamage.Invoke( this );
				}
			}

			// Checked again because a BeforeLethalDamage handler may have made the object
			// invincible.
			if ( !alive || isInvincible ) {
				
				return;
			}

			double actualDamage = _damage;
			
			if ( shield != null ) {
				
				// UseCapacity returns the part the shield could not absorb; any overflow means the
				// shield broke, so it is removed.
				actualDamage = shield.UseCapacity( _damage );
				
				if ( actualDamage > 0 ) {
					RemoveShield();
				}
			}
			
			damage += actualDamage;
			
			// special case, lasers add a constant damage amount per second, resulting in a floating damage text per second.
			// infinitely charged lasers would then result in infinitely frequent floating damage texts per second - therefore, we sum up all lasers damage that happens within 0.1 seconds.
			if ( _weaponType == WeaponType.Laser ) {
				
				accumulatedDamage += actualDamage;
				containsAccumulatedCrit |= _isCrit;
			}

			else if( actualDamage > 0 ) {
				InGameUIController.Instance.AddDamageText( ColliderPosition, actualDamage, _isCrit );
			}

			// Fires even for zero damage when the shield soaks it all, despite the summary above.
			if ( DamageReceived != null ) {

				DamageReceived.Invoke();
			}
			
			// Death fires only once, since alive is false after this and later hits return early.
			if ( damage >= maxHealth ) {
				
				// add the left over laser damage as damage text
				if ( accumulatedDamage > 0 ) {
					// Shown now, because an object that has died may not reach Update again.
					InGameUIController.Instance.AddDamageText( ColliderPosition, accumulatedDamage, _isCrit || containsAccumulatedCrit );
					accumulatedDamage = 0;
					containsAccumulatedCrit = false;
				}

				alive = false;

				if ( Died != null ) {
					Died.Invoke( this );
				}
			}
		}

		/// <summary>
		/// Updates the Destructible per frame.
		/// </summary>
		private void Update() {

			timeSinceLastFutureDamage += TimeManager.DeltaTime;

			// Clears future damage whose shots never landed, so the object can be targeted again.
			if ( timeSinceLastFutureDamage > 2f && futureDamage > 0 ) {

				futureDamage = 0;
				timeSinceLastFutureDamage = 0f;
			}
			
			
			damageTimer += TimeManager.DeltaTime;
			
			// Steps by 0.1 instead of resetting, so the leftover time carries over; batches below
			// 1 wait for the next tick.
			if ( damageTimer > 0.1f ) {
				
				damageTimer -= 0.1f;
				
				if ( accumulatedDamage >= 1 ) {
					
					InGameUIController.Instance.AddDamageText( ColliderPosition, accumulatedDamage, containsAccumulatedCrit );
					accumulatedDamage = 0;
					containsAccumulatedCrit = false;
				}
			}

			if ( Regenerate ) {

				regenerationTimer += TimeManager.DeltaTime;

				// Regains RegenerationPercentage as a fraction of maxHealth per interval: 0.05
				// with maxHealth 200 is 10 per interval. With an interval of 0, it heals every
				// frame.
				if ( regenerationTimer >= RegenerationInervall ) {

					regenerationTimer -= RegenerationInervall;

					double regenAmount = ( ( RegenerationPercentage * maxHealth ) );
					
					damage = Math.Max( 0, damage - regenAmount );
				}
			}
		}

		public void onObjectReleased( GameObject _releasedObject ) {

			if ( ObjectReleased != null ) {
				ObjectReleased.Invoke( this );
			}
		}
		
		/// <summary>
		/// Resets the Destructible to regain its full health and serve as a "new" object.
		/// </summary>
		public void Reset() {

			damage = 0;
			futureDamage = 0;
			alive = true;
			damageTimer = 0;
			isInvincible = false;
		}

        /// <summary>
        /// Expects a Collider on this object or a child, set as a trigger.
        /// </summary>
        public bool DoSanityCheck() {

            bool sane = true;

            if ( !gameObject.GetComponentInChildren<Collider>() ) {

                Debug.LogWarning( "Destructible should have a Collider attached.", gameObject );
                sane = false;
            }

            else {

                Collider c = gameObject.GetComponentInChildren<Collider>();

                if ( !c.isTrigger ) {

                    Debug.LogWarning( "Destructible Collider should be marked as Trigger! " + gameObject.name, gameObject );
                    sane = false;
                }
            }

            return sane;
        }
    }
}
