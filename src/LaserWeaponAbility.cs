/*
 * Exposes a LaserWeapon as an ability: Activate runs the weapon's command sequence and calls the
 * supplied callback once, when the weapon reports completion. Ability values go to the weapon's
 * SetDPS after being multiplied by DPSFactor and the LaserDamage boost. While in use it stays
 * attached to the player ship at zero local offset, and it releases itself to the pool when
 * AbilityManager raises Reset.
 */
using System;
using aldetor.config;
using aldetor.util;

namespace aldetor
{
	public class LaserWeaponAbility : IAbility, IPoolingAware
	{
		public LaserWeapon Weapon;

		private Action completionCallback = null;

		public double DPSFactor = 1;

		public override void Activate(Action _callback)
		{
			completionCallback = _callback;

			// Each Activate subscribes once; onWeaponCompleted removes the subscription on the
			// first completion.
			Weapon.StateMachineCompleted += onWeaponCompleted;
			Weapon.ActivateWeapon();
		}

		private void onWeaponCompleted()
		{
			Weapon.StateMachineCompleted -= onWeaponCompleted;

			// The callback is cleared before being called, so it runs once and may start a new
			// activation itself.
			Action callback = completionCallback;
			completionCallback = null;

			if (callback != null)
			{
				callback();
			}
		}

		public override void SetAbilityValue(double _val)
		{
			// Example: a value of 40 with DPSFactor 1.5 passes 60 to the boost calculation before
			// it reaches SetDPS.
			double mDamage = BoostHelper.CalculateBoostedValue(_val*DPSFactor, BoostQueryType.LaserDamage);
			Weapon.SetDPS(mDamage);
		}

		public override double GetDefaultCritChance()
		{
			return Weapon.GetDefaultCritChance();
		}

		public override double GetDefaultCritFactor()
		{
			return Weapon.GetDefaultCritFactor();
		}

		public override void SetCritStats(double _chance, double _factor)
		{
			Weapon.SetCritStats(_chance, _factor);
		}

		void OnDestroy()
		{
			AbilityManager.Instance.Reset -= onabilityReset;
		}

		/// <summary>
		/// A release notice for another object releases this object too, while the check stops the
		/// release of this object from starting another one.
		/// </summary>
		public void onObjectReleased(UnityEngine.GameObject _releasedObject)
		{
			AbilityManager.Instance.Reset -= onabilityReset;

			//_releasedObject == this.gameObject avoids infinite recursion because of this release call AND the onObjectReleased method the weapon will receive
			if (_releasedObject != gameObject)
			{
				PooledObjectManager.Instance.ReleaseObject(this.gameObject);
			}
		}

		/// <summary>
		/// Subscribing on every reuse is matched by the unsubscribe in onObjectReleased.
		/// </summary>
		public void Reset()
		{
			PlayerShip playerShip = ShipManager.Instance.PlayerShip;
			if (playerShip != null)
			{
				transform.SetParent(playerShip.transform, false);
				transform.localPosition = UnityEngine.Vector3.zero;
				transform.localRotation = UnityEngine.Quaternion.identity;
			}

			AbilityManager.Instance.Reset += onabilityReset;
		}

		private void onabilityReset()
		{
			PooledObjectManager.Instance.ReleaseObject(gameObject);
		}

		/// <summary>
		/// Re-zeroed every frame so the ability stays exactly on its parent.
		/// </summary>
		private void Update()
		{
			transform.localPosition = UnityEngine.Vector3.zero;
			transform.localRotation = UnityEngine.Quaternion.identity;
		}
	}
}
