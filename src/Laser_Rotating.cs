/*
 * Runs a pooled laser ability that spins its rays about the world y axis while they fire for
 * Duration seconds. Afterwards it waits for every beam to go inactive before returning to the pool
 * and invoking the completion callback. Activate starts the rays and the timer, and Update
 * advances the states. Reset parents the object to the player ship and zeroes the spin. Each ray's
 * damage is the ability value scaled by DamageFactor.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace aldetor {

[RequireComponent(typeof(Prefetchable))]
public class Laser_Rotating : IAbility, IPoolingAware
{

	public enum State {
		Disabled, Active, PendingShutDown
	}

	public float Duration;
	public float RotationSpeed;
	public List<IonStormLaserRay> LaserRays = new List<IonStormLaserRay>();
	public double DamageFactor;

	private float timeElapsed;
	/// <summary>
	/// Kept apart from timeElapsed: Activate zeroes only timeElapsed, so the spin angle carries
	/// across activations until Reset.
	/// </summary>
	private float rotationTimer;
	private State state;
	
	private Action completionCallback;

	//**************************************************************************
	//**************************************************************************
	public override void Activate (Action _callback) {
		for( int i=0; i<LaserRays.Count; ++i ) {
			LaserRays[i].Activate();
		}
		// Restarting the timer at zero lets a reused instance run its full Duration again.
		timeElapsed = 0.0f;
		state = State.Active;
		completionCallback = _callback;
	}
	
	//**************************************************************************
	//**************************************************************************
	public override void SetAbilityValue( double _val ) {
		// For example, _val 80 with DamageFactor 1.25 gives each ray 100.
		for( int i=0; i<LaserRays.Count; ++i ) {
			LaserRays[i].SetDamage( _val * DamageFactor );
		}
	}

	public override double GetDefaultCritChance() {
		return 0.0;
	}

	public override double GetDefaultCritFactor() {
		return 0.0;
	}

	public override void SetCritStats( double _chance, double _factor ) {
	}
	
	//**************************************************************************
	//**************************************************************************
	public void onObjectReleased (GameObject _releasedObject) {
	}

	public void Reset() {
		PlayerShip player = ShipManager.Instance.PlayerShip;
		if( player != null ) {
			// worldPositionStays false, plus the zero local position below, centres the lasers on
			// the ship. Without a player ship the parent is unchanged, but the state and spin
			// still reset.
			transform.SetParent(player.transform,false);
			transform.localPosition = Vector3.zero;
			transform.rotation = Quaternion.identity;
		}
		state = State.Disabled;
		rotationTimer = 0;
	}
	
	//**************************************************************************
	//**************************************************************************
	private void Update()
	{
		// The timer runs in every state, so spinning continues while disabled or shutting down.
		rotationTimer += TimeManager.DeltaTime;
		transform.localPosition = Vector3.zero;
		// For example, RotationSpeed 90 after 2 seconds gives 180 degrees about y. This is a world
		// rotation, so the ship's own turning is ignored.
		transform.rotation = Quaternion.Euler(0.0f,rotationTimer * RotationSpeed,0.0f);
		if( state == State.Active ) {
			timeElapsed += TimeManager.DeltaTime;
			// Once elapsed time reaches Duration, the rays are told to stop. The PendingShutDown
			// check below runs in the same frame.
			if( timeElapsed >= Duration ) {
				state = State.PendingShutDown;
				for( int i=0; i<LaserRays.Count; ++i ) {
					LaserRays[i].Deactivate();
				}
			}
		}
		
		if( state == State.PendingShutDown ) {
			bool beamActive = false;
			for( int i=0; i<LaserRays.Count; ++i ) {
				if( LaserRays[i].BeamActive ) {
					beamActive = true;
					break;
				}
			}
			if( !beamActive ) {
				state = State.Disabled;
				// The callback is cleared before release and invocation, so a callback that
				// reactivates this object keeps its new callback.
				Action callback = completionCallback;
				completionCallback = null;
				PooledObjectManager.Instance.ReleaseObject(gameObject);
				if( callback != null ) {
					callback();
				}
			}
		}
	}

}

}
