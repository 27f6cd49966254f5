/*
 * Fires pooled missiles at enemies, one per call to Shoot, either on demand or from three timed
 * modes handled in Update. The modes are missile storm, instant missile storm and auto-fire, and
 * each pauses during cutscenes. Shoot picks the nearest enemy when no target is given and
 * announces future damage on it. LaunchMissile then chooses the normal or boosted prefab, rolls a
 * crit, and builds a start path through the next control point. Crit chance and factor come from
 * base values unless an override of zero or more is set.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using aldetor;
using aldetor.debug;
using aldetor.statistics;
using aldetor.util;

namespace aldetor {

public class MissileLauncher : MonoBehaviour {

	public double BaseCritChance;
	public double BaseCritFactor;

	public List<Vector3> ControlPoints;
	public Prefetchable Projectile;
	public Prefetchable BoostedProjectile;
	public int ProjectileCount = 1;
	
	private bool boostActive = false;
	private double overridenCritChance = -1.0;
	private double overridenCritFactor = -1.0;
	/// <summary>
	/// Cycles through ControlPoints, one per missile; with 3 points the sequence is 0, 1, 2, 0 and
	/// so on.
	/// </summary>
	private int lastControlPointIdx;

	private bool autoMode = false;

	private bool missileStormActive;
	private float missileStormBurstCounter;

	private bool instantMissileStormActive;
	private float instantMissileStormBurstCounter;

	private bool autoFireActive;
	private float autoFireCounter;
	private float autoFireBurstCounter;
	public float ProjectileDelay = 0.1f;

	public bool PlaySound;
	private double damage = 10.0;
	public List<AudioClip> Sound = new List<AudioClip>();
	private AudioSource audioSource;

	public float AutoFireCounter {
		get {return autoFireCounter;}
	}

	//**************************************************************************
	//**************************************************************************
	void Awake () {
		// Asks the pool to keep 16 instances of Projectile available for this launcher.
		PooledObjectManager.Instance.Require(Projectile,16);
	}

	public void SetDamge( double _damage ) {
		damage = _damage;
	}

	public void SetBoostActive( bool _val ) {
		boostActive = _val;
	}
	
	private float t = 0.2f;

	void Update()
	{
		if( missileStormActive && !TimeManager.CutsceneActive ) {
			missileStormBurstCounter -= TimeManager.DeltaTime;
			if( missileStormBurstCounter < 0.0f ) {
				// Each burst adds 0.125 instead of resetting the counter, so leftover time carries
				// over and the rate averages 8 shots per second. Only one shot fires per frame, so
				// after a long frame the counter stays negative and catches up over the next
				// frames.
				missileStormBurstCounter += 0.125f;
				Shoot(null);
			}
		}
		if( instantMissileStormActive && !TimeManager.CutsceneActive ) {
			instantMissileStormBurstCounter -= TimeManager.DeltaTime;
			if( instantMissileStormBurstCounter < 0.0f ) {
				instantMissileStormBurstCounter += 0.125f;
				Shoot(null);
			}
		}
		if( autoFireActive && !TimeManager.CutsceneActive ) {
			autoFireCounter -= TimeManager.DeltaTime;
			autoFireBurstCounter -= TimeManager.DeltaTime;
			if( autoFireBurstCounter < 0.0f ) {
				// The base rate of 4 shots per second passes through two boosts in turn. For
				// example, a boosted result of 8 gives an interval of 0.125 seconds.
				double shootsPerSec = BoostHelper.CalculateBoostedValue(4.0,BoostQueryType.AutoTapMissileCount);
				shootsPerSec = BoostHelper.CalculateBoostedValue(shootsPerSec,BoostQueryType.MissileMultiplicator);
				autoFireBurstCounter += (1.0f / (float)shootsPerSec);
				Shoot(null);
			}
			// The duration is checked after the shot, so the final frame can still fire before
			// auto-fire switches off.
			if( autoFireCounter < 0.0f ) {
				autoFireActive = false;
			}
		}
	}

	public void StartInstantMissileStorm() {
		instantMissileStormActive = true;
	}

	public void StopInstantMissileStorm() {
		instantMissileStormActive = false;
	}

	public void StartAutoFire( float _duration = 10.0f ) {
		// Counts the auto-tap in the sector statistics. The burst counter starts at 0, so the
		// first shot fires on the first Update after the call, when the counter drops below zero.
		SectorStatistics.Instance.CountAutoTap();
		autoFireActive = true;
		autoFireCounter = _duration;
		autoFireBurstCounter = 0.0f;
	}

	public void StopAutoFire() {
		autoFireActive = false;
		// Also zeroes the remaining time, so AutoFireCounter reads 0 afterwards.
		autoFireCounter = 0.0f;
	}

	public void StartMissileStorm() {
		missileStormActive = true;
	}

	public void StopMissileStorm() {
		missileStormActive = false;
	}

	public void Shoot(GameObject _target = null) {
		if( _target == null ) {
			// Without an explicit target, the nearest enemy to the launcher is used. If there is
			// none, the missile flies its untargeted path.
			Enemy enemy = EnemyManager.Instance.GetNearestEnemy (transform.position);
			if (enemy != null) _target = enemy.gameObject;
		}
		GameObject target = _target;
		if( target ) {
			Destructible destructible = target.GetComponent<Destructible>();
			// The base damage, before any crit, is announced as future damage. The target must
			// carry a Destructible component on its own object.
			destructible.AddFutureDamage(damage,WeaponType.Projectile);
			Enemy enemy = target.GetComponent<Enemy>();
			LaunchMissile( enemy );
		} else {
			LaunchMissile( null );
		}
	}

	private bool LaunchMissile (Enemy _enemy) {
		Prefetchable proj = Projectile;
		// Any active storm mode or an active boost switches every launch to the boosted prefab.
		if( missileStormActive || instantMissileStormActive || boostActive ) {
			proj = BoostedProjectile;
		}
		GameObject obj = PooledObjectManager.Instance.GetObject (proj,transform.position,Quaternion.identity);
		MissileProjectile missile = obj.GetComponent<MissileProjectile> ();
		// The multiplier is 1 or 1 plus the crit factor. For example, damage 10 with a factor of
		// 0.5 gives 15, flagged as a crit.
		double critMult = getCritFactor();
		missile.SetDamage (damage * critMult, critMult > 1.0 );
		missile.SetSpeed (80.0f);
		List<Vector3> path = new List<Vector3> ();
		path.Add (transform.position);
		// The control point is in launcher space: rotating it by the launcher's rotation and
		// adding its position gives a world point.
		Vector3 p = transform.position + transform.rotation * ControlPoints [lastControlPointIdx];
		path.Add (p);
		if (!_enemy) {
			// With no enemy, the path is extended 10 units forward past the control point. During
			// a missile storm it also gets a random point with x from -25 to 25 and z from 20 to
			// 50 in launcher space.
			path.Add (transform.position + transform.rotation * (ControlPoints [lastControlPointIdx] + 10.0f * Vector3.forward));
			if (missileStormActive) {
				float x = UnityEngine.Random.Range (-25.0f, 25.0f);
				float y = UnityEngine.Random.Range (20.0f, 50.0f);
				path.Add (transform.position + transform.rotation * new Vector3 (x, 0.0f, y));
			}
		}
		missile.SetStartPath (path);
		if (_enemy) {
			Destructible destructible = _enemy.GetComponentInChildren<Destructible> ();
			// Retargeting is turned off for missiles aimed here, and the target Destructible is
			// looked up among the enemy's children.
			missile.SetTarget(destructible,false);
		}
		lastControlPointIdx++;
		if (lastControlPointIdx >= ControlPoints.Count) {
			lastControlPointIdx = 0;
		}
		return true;
	}

	//**************************************************************************
	//**************************************************************************

	private double getCritFactor() {
		double critChance = BaseCritChance;
		if( overridenCritChance >= 0.0 ) {
			critChance = overridenCritChance;
		}
		// Random.value is compared with <=, so a chance of 1 always crits.
		if( UnityEngine.Random.value <= critChance ) { // crit
			double critFactor = BaseCritFactor;
			if( overridenCritFactor >= 0.0 ) {
				critFactor = overridenCritFactor;
			}
			return 1.0 + critFactor;
		} else { // no crit
			return 1.0;
		}
	}

	public void SetCritStats( double _chance, double _factor ){
		// Passing a negative value for either stat restores its base value in getCritFactor.
		overridenCritChance = _chance;
		overridenCritFactor = _factor;
	}

	public double GetDefaultCritChance() {
		return BaseCritChance;
	}

	public double GetDefaultCritFactor() {
		return BaseCritFactor;
	}

	public System.Collections.Generic.List<PrefetchInfo> GetPrefetchObjects() {
		List<PrefetchInfo> ret = new List<PrefetchInfo>();
		// Two projectiles per ProjectileCount are prefetched; for example, a count of 1 gives 2.
		ret.Add(new PrefetchInfo{Prefab=Projectile,Count=2*ProjectileCount});
		return ret;
	}
}

}
