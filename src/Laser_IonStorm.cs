/*
 * Runs a pooled laser ability that counts down from Duration, stops its rays, and releases itself
 * once every beam is inactive, then invokes the completion callback. Damage passes through the
 * LaserDamage boost before reaching the rays. Crit chance and factor come from base values unless
 * an override of zero or more has been set. Reset subscribes to AbilityManager.Reset so that a
 * global ability reset returns the object to the pool. onObjectReleased and OnDestroy remove that
 * subscription.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using aldetor.config;

namespace aldetor {

[RequireComponent(typeof(Prefetchable))]
public class Laser_IonStorm : IAbility, IPoolingAware
{
	public enum State {
		Disabled, Active, PendingShutDown
	}
	
	public float Duration;
	public List<IonStormLaserRay> lasers = new List<IonStormLaserRay>();
	public double DPSFactor = 1.0;
	public double BaseCritChance;
	public double BaseCritFactor;
	
	private float timeElapsed;
	private State state;
	
	private Action completionCallback;

	/// <summary>
	/// -1 means no override. Any value of zero or more, including 0, replaces the base value in
	/// updateCritStats.
	/// </summary>
	private double overridenCritChance = -1.0;
	private double overridenCritFactor = -1.0;
	
	//**************************************************************************
	//**************************************************************************
	private void Update()
	{
		if( state == State.Active ) {
			// Counts down rather than up. With Duration 2 and 1-second frames the values are 1, 0,
			// then -1, so deactivation happens on the third frame because the test is strict.
			timeElapsed -= TimeManager.DeltaTime;
			if( timeElapsed < 0.0f ) {
				Deactivate();
			}
		}
		if( state == State.PendingShutDown ) {
			bool beamActive = false;
			for( int i=0; i<lasers.Count; ++i ) {
				if( lasers[i].BeamActive ) {
					beamActive = true;
					break;
				}
			}
			if( !beamActive ) {
				state = State.Disabled;
				Action callback = completionCallback;
				completionCallback = null;
				PooledObjectManager.Instance.ReleaseObject(gameObject);
				if( callback != null ) {
					callback();
				}
			}
		}
	}
	
	//**************************************************************************
	//**************************************************************************
	public override void Activate(Action _callback) {
		// The countdown starts at Duration before the rays are switched on. Setting the state to
		// Active is what lets Update begin counting.
		timeElapsed = Duration;
		for( int i=0; i<lasers.Count; ++i ) {
			lasers[i].Activate();
		}
		state = State.Active;
		completionCallback = _callback;
	}
	
	/// <summary>
	/// Stops every ray and hands control to the PendingShutDown branch of Update, which waits for
	/// the beams to go dark.
	/// </summary>
	private void Deactivate() {
		for( int i=0; i<lasers.Count; ++i ) {
			lasers[i].Deactivate();
		}
		state = State.PendingShutDown;
	}

	void OnDestroy() {
		// Removes the handler so AbilityManager does not keep a reference to this destroyed
		// component.
		AbilityManager.Instance.Reset -= onAbilityReset;
	}
	
	//**************************************************************************
	//**************************************************************************

	public void onObjectReleased (GameObject _releasedObject) {
		// Clearing the overrides makes the next use fall back to the base crit values. The
		// unsubscribe pairs with the subscription in Reset, so the two calls must alternate or the
		// handler is added twice.
		overridenCritChance = -1.0;
		overridenCritFactor = -1.0;
		AbilityManager.Instance.Reset -= onAbilityReset;
	}

	public void Reset() {
		state = State.Disabled;
		AbilityManager.Instance.Reset += onAbilityReset;
	}

	private void onAbilityReset() {
		// Returns the object to the pool directly, without changing the state or invoking the
		// completion callback.
		PooledObjectManager.Instance.ReleaseObject(gameObject);
	}
	
	public override void SetAbilityValue( double _val ) {
		// For example, _val 100 with DPSFactor 1.5 sends 150 into the LaserDamage boost, and the
		// boosted result goes to every ray. Crit stats are pushed afterwards as well, so the rays
		// receive both values together.
		double damage = BoostHelper.CalculateBoostedValue(_val * DPSFactor, BoostQueryType.LaserDamage );
		for( int i=0; i<lasers.Count; ++i ) {
			lasers[i].SetDamage(damage);
		}
		updateCritStats();
	}

	public override double GetDefaultCritChance() {
		return BaseCritChance;
	}

	public override double GetDefaultCritFactor() {
		return BaseCritFactor;
	}

	public override void SetCritStats( double _chance, double _factor ) {
		overridenCritChance = _chance;
		overridenCritFactor = _factor;
		updateCritStats();
	}

	/// <summary>
	/// Picks each stat separately. For example, a base chance of 0.1 with the override at -1 gives
	/// 0.1, while an override of 0 gives 0.
	/// </summary>
	private void updateCritStats () {
		double critChance = BaseCritChance;
		if( overridenCritChance >= 0.0 ) {
			critChance = overridenCritChance;
		}
		double critFactor = BaseCritFactor;
		if( overridenCritFactor >=0.0 ) {
			critFactor = overridenCritFactor;
		}
		for( int i=0; i<lasers.Count; ++i ) {
			lasers[i].SetCritStats(critChance,critFactor);
		}
	}

}

}
