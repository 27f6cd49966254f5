/*
 * Runs a pooled ability that switches on a list of laser rays for Duration seconds and then
 * returns itself to the pool. Activate starts the rays and the timer, and Update moves the state
 * from Active to PendingShutDown to Disabled. The object is released and the completion callback
 * fires only once no ray still reports BeamActive. Reset parents the object to the player ship.
 * Each ray's damage is the ability value scaled by DamageFactor.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace aldetor {

[RequireComponent( typeof(Prefetchable) )]
public class Laser_1 : IAbility, IPoolingAware
{

	/// <summary>
	/// Disabled means idle, and Active means the timer is running. PendingShutDown means the rays
	/// have been told to stop but the code is waiting for every beam to report inactive.
	/// </summary>
	public enum State {
		Disabled, Active, PendingShutDown
	}

	public float Duration;
	public List<IonStormLaserRay> LaserRays = new List<IonStormLaserRay>();
	/// <summary>
	/// Multiplies the ability value for each ray; for example, a value of 200 with a factor of 0.5
	/// gives every ray 100 damage.
	/// </summary>
	public double DamageFactor;

	private float timeElapsed;
	private State state;

	private Action completionCallback;

	//**************************************************************************
	//**************************************************************************
	public override void Activate (Action _callback) {
		for( int i=0; i<LaserRays.Count; ++i ) {
			LaserRays[i].Activate();
		}
		// The timer restarts at zero on each activation, so a reused pooled instance runs the full
		// Duration again.
		timeElapsed = 0.0f;
		state = State.Active;
		completionCallback = _callback;
	}

	//**************************************************************************
	//**************************************************************************
	public override void SetAbilityValue( double _val ) {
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

	/// <summary>
	/// SetParent with worldPositionStays false, plus the zero local position, puts the lasers at
	/// the ship's origin. When there is no player ship, the parent is left as it was, but the state
	/// still drops to Disabled.
	/// </summary>
	public void Reset() {
		PlayerShip player = ShipManager.Instance.PlayerShip;
		if( player != null ) {
			transform.SetParent(player.transform,false);
			transform.localPosition = Vector3.zero;
			transform.rotation = Quaternion.identity;
		}
		state = State.Disabled;
	}

	//**************************************************************************
	//**************************************************************************
	private void Update()
	{
		// Both are re-applied every frame. Because the world rotation is forced to identity, the
		// rays ignore the parent ship's rotation.
		transform.localPosition = Vector3.zero;
		transform.rotation = Quaternion.identity;
		if( state == State.Active ) {
			timeElapsed += TimeManager.DeltaTime;
			// With Duration 3 and frames of 1 second, the third frame reaches 3, stops the rays
			// and enters PendingShutDown. The check below runs in that same frame, so the object
			// can be released on that very frame.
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
				// The callback is copied and cleared before release and invocation. If the
				// callback reactivates this object, the new callback set by Activate is therefore
				// not wiped.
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
