/*
 * Runs a pooled drone ability. RotationTransform is eased along local z and spun about z while the
 * drones fire. When LifeTime is reached, an explosion spawns at each drone, the object returns to
 * the pool, and the completion callback runs. Damage per second passes through the LaserDamage
 * boost. Crit values use overrides when they are zero or more, and both are pushed to every drone
 * together. Reset subscribes to AbilityManager.Reset so a global reset releases the object.
 * onObjectReleased clears the per-use state and removes that subscription.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

using aldetor;
using aldetor.config;
using aldetor.util;

namespace aldetor {	

[RequireComponent(typeof(Prefetchable))]
public class Laser_LaserDrones : IAbility, IPoolingAware
{
	
	public enum State {
		None,FadeIn,Laser,FadeOut
	}

	public double BaseCritChance;
	public double BaseCritFactor;

	public List<Drone> Drones = new List<Drone>();
	public List<Prefetchable> Explosions = new List<Prefetchable>();

	public Transform RotationTransform;
	public double DPSFactor = 1.0;
	public float LifeTime = 10.0f;
	public float RotationSpeed;

	/// <summary>
	/// Cached so that SetCritStats can resend the current damage; updateDamage always sends damage
	/// and crit stats together.
	/// </summary>
	private double damagePerSecond;
	/// <summary>
	/// -1 means use the base value. Any value of zero or more overrides it.
	/// </summary>
	private double overridenCritChance = -1.0;
	private double overridenCritFactor = -1.0;
	
	private float timeElapsed;
	
	private Action completionCallback;
	
	private State state;
	
	private ValueEasing DroneEasing;

	public override void Activate (Action _callback)
	{
		state = State.FadeIn;
		// A new easing is built on every activation. Its Current value drives the local z offset
		// of RotationTransform in Update.
		DroneEasing = new ValueEasing(-20.0f,8.0f,2.0f,SplineEasing.BackOut);
		completionCallback = _callback;
		for( int i=0; i<Drones.Count; ++i ) {
			Drones[i].Activate();
		}
	}
	
	//**************************************************************************
	//**************************************************************************
	public override void SetAbilityValue( double _val ) {
		// For example, _val 50 with DPSFactor 2 sends 100 into the LaserDamage boost, and the
		// result is stored as damage per second.
		double val = BoostHelper.CalculateBoostedValue(_val * DPSFactor, BoostQueryType.LaserDamage ); 
		damagePerSecond = val;
		updateDamage();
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
		updateDamage();
	}

	/// <summary>
	/// Both setters go through here, so every drone always gets the latest DPS together with the
	/// resolved crit chance and factor.
	/// </summary>
	private void updateDamage () {
		double critChance = BaseCritChance;
		if( overridenCritChance >= 0.0 ) {
			critChance = overridenCritChance;
		}
		double critFactor = BaseCritFactor;
		if( overridenCritFactor >=0.0 ) {
			critFactor = overridenCritFactor;
		}
		for( int i = 0; i < Drones.Count; ++ i ) {
			Drones[i].SetDPS( damagePerSecond );
			Drones[i].SetCritStats( critChance, critFactor );
		}	
	}
	//**************************************************************************
	//**************************************************************************
	private void Update()
	{
		// Only Reset zeroes timeElapsed, so both the lifetime and the spin angle are measured from
		// the last Reset.
		timeElapsed += TimeManager.DeltaTime;
		if( DroneEasing != null ) {
			DroneEasing.Increase(TimeManager.DeltaTime);
			// Only the z offset comes from the easing; the x and y offsets stay at zero.
			RotationTransform.localPosition = new Vector3(0.0f,0.0f,DroneEasing.Current);
			if( DroneEasing.EndReached ) {
			}
		}
		// The angle grows with time; for example, RotationSpeed 36 after 5 seconds gives 180
		// degrees about z. It is set as a world rotation, so the parent's rotation does not carry
		// over.
		RotationTransform.rotation = Quaternion.Euler(0.0f,0.0f,timeElapsed * RotationSpeed );
		transform.position = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		// The null check on the callback limits expiry to once per activation, because the
		// callback is cleared below. After a Reset without a new Activate, reaching LifeTime does
		// nothing.
		if( timeElapsed >= LifeTime && completionCallback != null ) {
			for( int i=0; i<Drones.Count; ++i ) {
				// Random.Range with int bounds excludes the upper bound, so the index falls in 0
				// to Count-1. Explosions must hold at least one entry.
				PooledObjectManager.Instance.GetObject(Explosions[UnityEngine.Random.Range(0,Explosions.Count)],Drones[i].transform.position,Quaternion.identity);
			}
			// The object is released before the callback runs, and the callback is copied out and
			// cleared first so the callback can set a new one safely.
			PooledObjectManager.Instance.ReleaseObject(gameObject);
			Action action = completionCallback;
			completionCallback = null;
			action();
		}
	}

	void OnDestroy() {
		AbilityManager.Instance.Reset -= onabilityReset;
	}
	
	//**************************************************************************
	//**************************************************************************
	public void onObjectReleased (GameObject _releasedObject) {
		// Overrides, easing and state are cleared so that the next use starts from base values
		// with no easing running.
		overridenCritChance = -1.0;
		overridenCritFactor = -1.0;
		DroneEasing = null;
		state = State.None;
		AbilityManager.Instance.Reset -= onabilityReset;
		// When the notification is about some other object, this instance also returns its own
		// gameObject to the pool.
		if( _releasedObject != gameObject ) {
			PooledObjectManager.Instance.ReleaseObject(gameObject);
		}
	}
	
	public void Reset() {
		// Clears the timer and callback, so Update does nothing at expiry until Activate supplies
		// a callback again.
		timeElapsed = 0;
		completionCallback = null;
		AbilityManager.Instance.Reset += onabilityReset;
		
	}
	
	private void onabilityReset() {
		PooledObjectManager.Instance.ReleaseObject(gameObject);
	}

}

}
