/*
 * Moves a pooled missile along a spline. It is advanced from outside through Update_internal,
 * after Reset registers it with ProjectileManager, and release unregisters it. Each step rebuilds
 * a spline from startPath, plus the live collider position of the target when there is one. The
 * missile is then placed elapsedTime times speed along that spline. When the target dies, is
 * released or goes inactive, the missile drops it and may lock onto the nearest enemy, announcing
 * its damage there. Damage is dealt only through a trigger hit on the target's collider. Any
 * announced future damage that never lands is withdrawn when the missile leaves.
 */
using UnityEngine; 
using System.Collections.Generic;
using aldetor;
using aldetor.debug;
using aldetor.util;

namespace aldetor {
[DisallowMultipleComponent]
[RequireComponent( typeof(Prefetchable), typeof(Rigidbody))]
public class MissileProjectile : MonoBehaviour, ISanityCheck, IPoolingAware, IPrefetchRequired, IProjectile
{
	public Prefetchable MissileTrail;
	public Transform TrailAnchor;
	public Prefetchable OnHitExplosion;

	public bool NoRetargeting;	
	
	private AudioSource audioSource;
	private Transform myTransform;
	private float speed = 80.0f;

	/// <summary>
	/// Rebuilt on every step from the current path, so it never holds state between frames.
	/// </summary>
	private LazySplineIterator splineIterator;

	private Destructible target;
	
	private GameObject trail;
	/// <summary>
	/// Holds the list passed to SetStartPath as-is. Reset and retargeting clear and append to that
	/// same list.
	/// </summary>
	private List<Vector3> startPath;
	private float elapsedTime;
	private bool endReached;
	public SoundList SoundList = new SoundList();
	private double damage;
	private bool isCriticalHit;
	private bool disarmed;
	private bool searchNewTarget = true;
	private CachedCamera cachedCamera = new CachedCamera();
	/// <summary>
	/// The last heading, used to extend the path after retargeting and for straight flight once a
	/// spline ends.
	/// </summary>
	private Vector3 lastDirection = Vector3.forward;
	private bool targetsPlayer;
	private bool exploded;

	public double Damage {
		get {return damage;}
	}

	public GameObject GetGameObject() {
		return gameObject;
	}
	
	//**************************************************************************
	//**************************************************************************
	void Awake () {
		myTransform = transform;
		// Missiles on the EnemyProjectile layer target the player and never retarget in
		// Update_internal.
		targetsPlayer = gameObject.layer == LayerMask.NameToLayer("EnemyProjectile");
		audioSource = GetComponent<AudioSource>();
	}
	
	//**************************************************************************
	//**************************************************************************
	public void SetSpeed ( float _speed ) {
		speed = _speed;
	}

	public void SetDamage ( double _damage, bool _isCrit ) {
		damage = _damage;
		isCriticalHit = _isCrit;
	}
	
	public void SetSearchNewTarget ( bool _val ) {
		searchNewTarget = _val;
	}

	/// <summary>
	/// searchNewTarget is set even when the target is already dead. In that case no events are
	/// subscribed and the previous target stays.
	/// </summary>
	public void SetTarget ( Destructible _target, bool _searchNewTarget = true ) {
		searchNewTarget = _searchNewTarget;
		if( _target.IsAlive) {
			_target.Died += OnTargetDied;
			_target.ObjectReleased += OnTargetReleased;
			target = _target;	
		}
	}

	private void OnTargetReleased (Destructible _destructible) {
		OnTargetDied(_destructible);
	}

	/// <summary>
	/// Unsubscribes from the target being dropped. If retargeting is allowed, it announces damage
	/// on the nearest enemy and adds the current position to startPath so the new curve passes
	/// through where the missile is now.
	/// </summary>
	private void OnTargetDied(Destructible _destructible) {
		_destructible.Died -= OnTargetDied;
		_destructible.ObjectReleased -= OnTargetReleased;
		target = null;
		if( !NoRetargeting && searchNewTarget ) {
			Enemy enemy = EnemyManager.Instance.GetNearestEnemy(transform.position);
			if( enemy ) {
				Destructible destructible = enemy.GetComponent<Destructible>();
				destructible.AddFutureDamage(damage,WeaponType.Projectile);
				SetTarget (destructible);
				startPath.Add(transform.position);
			}
		}
	}

	/// <summary>
	/// A trail is spawned at TrailAnchor, or at the missile itself when no anchor is set. The
	/// initial heading comes from the first two path points.
	/// </summary>
	public void SetStartPath ( List<Vector3> _path ) {
		startPath = _path;
		if (MissileTrail != null) {
			Transform spawnAnchor = TrailAnchor;
			if( spawnAnchor == null ) {
				spawnAnchor = transform;
			}
			trail = PooledObjectManager.Instance.GetObject (MissileTrail, spawnAnchor.position, spawnAnchor.rotation);
		}
		if( _path.Count > 1 ) {
			lastDirection = ( _path[1] - _path[0] ).normalized;
		}
	}
	
	//**************************************************************************
	//**************************************************************************
	public void onObjectReleased (GameObject _releasedObject) {
		// A missile that never exploded withdraws the damage it announced on its target.
		if( target != null && !exploded ) {
			target.ReduceFutureDamage( damage );
		}
		ProjectileManager.Instance.Unregister(this);
		if( target ) {
			target.Died -= OnTargetDied;
			target.ObjectReleased -= OnTargetReleased;
		}
		target = null;
		if( trail != null ) {
			Trail t = trail.GetComponent<Trail>();
			if( t != null ) {
				t.StopSpawningParticles();
			}
		}
		trail = null;
	}
	
	/// <summary>
	/// A disarmed missile still disappears on hitting its target, but it deals no damage and spawns
	/// no explosion. Its announced damage is withdrawn here.
	/// </summary>
	public void Disarm() {
		disarmed = true;	
		if( target ) {
			target.ReduceFutureDamage( damage );
		}
	}
	
	void OnEnable()
	{
		
		SoundList.PlayRandomSound(audioSource);
	}
	
	
	/// <summary>
	/// Clears per-flight state for reuse and registers with ProjectileManager, which drives
	/// Update_internal.
	/// </summary>
	public void Reset() {
		isCriticalHit = false;
		exploded = false;
		elapsedTime = 0.0f;
		disarmed = false;
		target = null;
		searchNewTarget = true;
		if( startPath != null ) {
			startPath.Clear();
		}
		ProjectileManager.Instance.Register(this);
	}
	
	//**************************************************************************
	//**************************************************************************
	public void Update_internal (float _dt) {
		// Leaving the screen releases the missile and withdraws its announced damage before any
		// movement happens.
		if( GameUtil.IsOutOfScreenDestroyable(cachedCamera.Main,transform.position) ) {
			PooledObjectManager.Instance.ReleaseObject(gameObject);
			if( target ) {
				target.ReduceFutureDamage(damage);
				target = null;
			}
			return;
		}
		elapsedTime += _dt;
		// A target that has become inactive without firing its events is dropped here, with damage
		// withdrawn and events unsubscribed.
		if( target != null && !target.gameObject.activeInHierarchy ) {
			target.ReduceFutureDamage (damage);
			target.Died -= OnTargetDied;
			target.ObjectReleased -= OnTargetReleased;
			target = null;
		}
		//If there is no target, but we aren't a player shot: Try to retarget!
		if( target == null && searchNewTarget && !NoRetargeting && !targetsPlayer ) {
			Enemy enemy = EnemyManager.Instance.GetNearestEnemy (myTransform.position);
			if (enemy) {
				Destructible destructible = enemy.GetComponent<Destructible> ();
				destructible.AddFutureDamage (damage, WeaponType.Projectile);
				SetTarget (destructible);
				startPath.Clear ();
				startPath.Add (myTransform.position);
				startPath.Add (myTransform.position + 10.0f * lastDirection);
				elapsedTime = 0.0f;
			}
		}
		if (target != null) {			
			// The target's current collider position is appended every frame, so the curve bends
			// as the target moves. At speed 80, 0.5 seconds puts the missile 40 units along the
			// spline.
			List<Vector3> splinePath = new List<Vector3> ();
			for( int i=0; i<startPath.Count; ++i ) {
				splinePath.Add(startPath[i]);
			}
			splinePath.Add(target.ColliderPosition);
			splineIterator = new LazySplineIterator (splinePath, -1, 1.0f, 0.5f);
			splineIterator.Increase (elapsedTime * speed);
			endReached = splineIterator.EndReached;
			// If the spline ends without a hit, the path restarts from the current position so the
			// missile keeps chasing the target.
			if (endReached) {
				startPath.Clear();
				startPath.Add (myTransform.position);
				startPath.Add (myTransform.position + 10.0f * lastDirection);
				elapsedTime = 0.0f;
			} else {
				Vector3 vel = splineIterator.Position - myTransform.position;
				lastDirection = vel.normalized;
				// LookRotation is skipped for a zero direction, which happens when the new
				// position equals the old one.
				if( lastDirection.sqrMagnitude > 0.0f ) {
					transform.rotation = Quaternion.LookRotation (lastDirection, Vector3.up);
				}
			}
			transform.position = splineIterator.Position;
		}
		else {
			// With no target, the missile follows the start path and then flies straight along
			// lastDirection at speed times dt per step.
			splineIterator = new LazySplineIterator (startPath, -1, 1.0f, 0.5f);
			splineIterator.Increase (elapsedTime * speed ); 
			if (splineIterator.EndReached) {
				// A unit heading has a squared length of 1, so 0.5 or less means the heading is
				// zero; the missile's current facing is used instead.
				if (lastDirection.sqrMagnitude <= 0.5f) {
					//When in doubt fly forward!
					lastDirection = transform.rotation * Vector3.forward;
				}
				myTransform.position += lastDirection * speed * _dt;
				myTransform.rotation = Quaternion.LookRotation (lastDirection, Vector3.up);
			} else {
				Vector3 vel = splineIterator.Position - myTransform.position;
				lastDirection = vel.normalized;
				if( lastDirection.sqrMagnitude > 0.0f ) {
					transform.rotation = Quaternion.LookRotation (lastDirection, Vector3.up);
				}
				transform.position = splineIterator.Position;
			}			
		}
		// The trail is moved to follow the anchor, or the missile itself, each step.
		if (trail) {
			if( TrailAnchor != null ) {
				trail.transform.position = TrailAnchor.position;
			} else {
				trail.transform.position = transform.position;
			}
		}
	}

	void OnTriggerEnter (Collider collider)
	{
		// Only the target's own collider triggers a hit. exploded is set before the release so
		// that onObjectReleased does not withdraw the damage that is about to land.
		if( target && collider.GetInstanceID() == target.Collider.GetInstanceID() ) {
			exploded = true;
			PooledObjectManager.Instance.ReleaseObject(gameObject);
			if( !disarmed ) {
				IDamageable damageable = collider.GetComponentInParent<IDamageable>();
				if( damageable != null ) {
					// Damage goes to the first IDamageable found on the collider or its parents,
					// carrying the crit flag set by the launcher.
					damageable.AddDamage(damage,WeaponType.Projectile,true,isCriticalHit);
				}
				if( OnHitExplosion != null ) {
					PooledObjectManager.Instance.GetObject(OnHitExplosion,transform.position,transform.rotation);
				}
			}
		}
	}

	/// <summary>
	/// Validates the prefab setup. A wrong layer only logs a warning, while a missing or
	/// non-trigger collider, a missing rigidbody, a non-kinematic rigidbody or gravity use makes
	/// the check fail.
	/// </summary>
	public bool DoSanityCheck ()
	{
		bool success = true;
		Collider collider = GetComponent<Collider>();
		if( !collider ) {
			Debug.LogWarning("Projectile has no collider attached!",gameObject);
			success = false;
		} else if( !collider.isTrigger ) {
			Debug.LogWarning("Projectile Collider has to be a Trigger!",gameObject);
			success = false;
		}
		if( gameObject.layer != LayerMask.NameToLayer("Projectile") &&  gameObject.layer != LayerMask.NameToLayer("EnemyProjectile") ) {
			Debug.LogWarning("Projectile has to be in Layer Projectile or in Layer EnemyProjectile!",gameObject);
		}
		Rigidbody body = GetComponent<Rigidbody>();
		if( !body ) {
			Debug.LogWarning("Projectile has no Rigid Body attached!",gameObject);
			success = false;
		} else {
			if( !body.isKinematic ) {
				Debug.LogWarning("Projectiole Rigidbody has to be kinematic!",gameObject);
				success = false;
			}
			if( body.useGravity ) {
				Debug.LogWarning("Projectile Rigidbody should not use Gravity!",gameObject);
				success = false;
			}
		}
		return success;
	}

	/// <summary>
	/// One trail and one hit explosion are prefetched per missile.
	/// </summary>
	public PrefetchInfo[] RequiredPrefetchables {
		get {return new []{
				new PrefetchInfo{Prefab=MissileTrail,Count=1},
				new PrefetchInfo{Prefab=OnHitExplosion,Count=1}};
		}
	}

}

}
