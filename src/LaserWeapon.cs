/*
 * Owns one LaserRay per entry in LaserPoints, taken from the pool and parented to those points in
 * Awake, and drives them through a MiniStateMachine built from a clone of Commands on each
 * ActivateWeapon. Damage is a per-second rate per ray: SetDPS scales the requested DPS by the
 * ratio of total wait time to wait time spent with the beam on, then splits it across the rays, so
 * the average output over the command list matches. A crit is rolled per ray each time the beam
 * switches on. When the state machine finishes, it is dropped and StateMachineCompleted is raised.
 */
using System;
using System.Collections.Generic;
using aldetor.statemachine;
using aldetor.util;
using UnityEngine;

namespace aldetor
{
	public class LaserWeapon : Weapon, IPoolingAware
	{
		public Prefetchable Laser;

		/// <summary>
		/// Read only in Awake, so changing it later does not add or remove rays.
		/// </summary>
		public List<Transform> LaserPoints = new List<Transform>();

		public bool UseTargetPoint;
		public Transform TargetPoint;

		public float Width;

		public double BaseCritChance = 0;
		public double BaseCritFactor = 0;

		private double overridenCritChance = -1;
		private double overridenCritFactor = -1;

		public LaserWeaponStateCmdList Commands = new LaserWeaponStateCmdList();

		private List<LaserRay> lasers = new List<LaserRay>();

		private double damage;

		private bool targetsPlayer;

		/// <summary>
		/// Null while no command sequence is running.
		/// </summary>
		private MiniStateMachine stateMachine = null;

		public event Action StateMachineCompleted;

		private void Awake()
		{
			targetsPlayer = this.gameObject.layer == LayerMask.NameToLayer("Enemy");

			for (int i = 0; i < LaserPoints.Count; i++)
			{
				// Placing at zero and parenting without keeping world position puts each ray
				// exactly at its laser point.
				GameObject obj = PooledObjectManager.Instance.GetObject(Laser, Vector3.zero, Quaternion.identity);
				obj.transform.SetParent(LaserPoints[i], false);

				LaserRay ray = obj.GetComponent<LaserRay>();
				ray.SetWidth(Width);
				ray.SetTargetMode(LaserRay.TargetMode.Follow);
				if (UseTargetPoint)
				{
					ray.UseTargetPoint(TargetPoint);
				}
				else
				{
					ray.UseTargetPoint(null);
				}

				lasers.Add(ray);
			}

			// Pushes the current damage, 0 until SetDamage or SetDPS is called, to every ray.
			updateDamage();
		}

		/// <summary>
		/// Returns the target of the first ray that has one, or null.
		/// </summary>
		public Destructible GetTarget()
		{
			for (int i = 0; i < lasers.Count; i++)
			{
				if (lasers[i].Target != null)
				{
					return lasers[i].Target;
				}
			}

			return null;
		}

		private void Update()
		{
			if (stateMachine != null)
			{
				stateMachine.Update(TimeManager.DeltaTime);
			}
		}

		/// <summary>
		/// Also clears any crit flag and crit-scaled damage set by ActivateBeam.
		/// </summary>
		private void updateDamage()
		{
			for (int i = 0; i < lasers.Count; i++)
			{
				lasers[i].SetDamage(damage, false);
			}
		}

		public override void SetSpeedFactor(double _speedFactor)
		{
		}

		public override void SetDamage(double _damage)
		{
			damage = _damage;
			updateDamage();
		}

		/// <summary>
		/// Example: Activate, Wait 2, Deactivate, Wait 3 gives 5 seconds of waiting with 2 under
		/// the beam, so the factor is 2.5. Only WaitCmd durations count, and with no beam time the
		/// factor is 1.
		/// </summary>
		private float getBeamFactor()
		{
			List<WaitCmd> waitCmds = Commands.GetCommands<WaitCmd>();
			float waittotal = 0;
			for (int i = 0; i < waitCmds.Count; i++)
			{
				waittotal += waitCmds[i].Duration;
			}

			float totalBeamDur = 0;

			bool beamActive = false;
			for (int i = 0; i < Commands.Commands.Count; i++)
			{
				IStateCmd cmd = Commands.Commands[i];

				if (cmd is LaserBeamCmd)
				{
					LaserBeamCmd beamCmd = cmd as LaserBeamCmd;
					if (beamCmd.ActionType == LaserBeamCmd.LaserBeamCmdType.Activate)
					{
						beamActive = true;
					}

					if (beamCmd.ActionType == LaserBeamCmd.LaserBeamCmdType.Deactivate)
					{
						beamActive = false;
					}
				}

				if (beamActive)
				{
					if (cmd is WaitCmd)
					{
						WaitCmd w = cmd as WaitCmd;
						totalBeamDur += w.Duration;
					}
				}
			}

			if (totalBeamDur > 0)
			{
				return waittotal / totalBeamDur;
			}

			return 1f;
		}

		public override void SetDPS(double _dps)
		{
			float factor = getBeamFactor();
			// Example: DPS 100 with factor 2.5 and two rays sets 125 per ray while the beam is on.
			damage = factor*_dps / lasers.Count;
			updateDamage();
		}

		public override void SetTarget(Destructible _target)
		{
			// Lasers have no target property
		}

		public override double GetDefaultCritChance()
		{
			return BaseCritChance;
		}

		public override double GetDefaultCritFactor()
		{
			return BaseCritFactor;
		}

		public override void SetCritStats(double _chance, double _factor)
		{
			overridenCritChance = _chance;
			overridenCritFactor = _factor;
		}

		private double getCritFactor()
		{
			double mCritChance = BaseCritChance;
			if (overridenCritChance >= 0)
			{
				mCritChance = overridenCritChance;
			}

			if (UnityEngine.Random.value <= mCritChance)
			{
				double mCritFactor = BaseCritFactor;
				if (overridenCritFactor >= 0)
				{
					mCritFactor = overridenCritFactor;
				}
				return 1 + mCritFactor;
			}
			return 1;
		}

		public override void SetBoost(bool _val)
		{
		}

		/// <summary>
		/// An enemy-layer weapon aims every ray at the player ship; otherwise all rays follow the
		/// enemy with the most health, and keep their old target if there is none.
		/// </summary>
		public void Retarget()
		{
			if (targetsPlayer)
			{
				for (int i = 0; i < lasers.Count; i++)
				{
					lasers[i].SetTargetType(LaserRay.LaserTargetType.Player);
					PlayerShip ps = ShipManager.Instance.PlayerShip;
					if (ps != null)
					{
						lasers[i].SetTarget(ps.Destructible);
					}
				}
			}
			else
			{
				Enemy e = EnemyManager.Instance.GetEnemyWithMostHealth();

				for (int i = 0; i < lasers.Count; i++)
				{
					if (e != null)
					{
						lasers[i].SetTarget(e.Destructible);
					}

					lasers[i].SetTargetMode(LaserRay.TargetMode.Follow);
					lasers[i].SetTargetType(LaserRay.LaserTargetType.Enemy);
				}
			}
		}

		/// <summary>
		/// Each ray rolls its own crit, so one ray can crit while another does not.
		/// </summary>
		public void ActivateBeam()
		{
			for (int i = 0; i < lasers.Count; i++)
			{
				double critFactor = getCritFactor();
				lasers[i].SetDamage(damage * critFactor, critFactor > 1);
				lasers[i].Activate();
			}
		}

		public void DeactivateBeam()
		{
			for (int i = 0; i < lasers.Count; i++)
			{
				lasers[i].Deactivate();
			}
		}

		/// <summary>
		/// The old machine is unsubscribed first, so a replaced run cannot raise
		/// StateMachineCompleted.
		/// </summary>
		public override void ActivateWeapon()
		{
			if (stateMachine != null)
			{
				stateMachine.CommandCompleted -= onStateMachineCompleted;
			}

			stateMachine = new MiniStateMachine(Commands.Clone());
			stateMachine.Context.SetGameObject(this.gameObject, true, false);

			stateMachine.CommandCompleted += onStateMachineCompleted;

			stateMachine.Activate(null);
		}

		public override void DeactivateWeapon()
		{
		}

		/// <summary>
		/// Clearing stateMachine stops Update from stepping it before listeners are told.
		/// </summary>
		private void onStateMachineCompleted(MiniStateMachine _miniStateMachine)
		{
			if (stateMachine != null)
			{
				stateMachine.CommandCompleted -= onStateMachineCompleted;
				stateMachine = null;
			}

			if (StateMachineCompleted != null)
			{
				StateMachineCompleted();
			}
		}

		/// <summary>
		/// Drops crit overrides and stops any running sequence without raising
		/// StateMachineCompleted.
		/// </summary>
		public void onObjectReleased(GameObject _releasedObject)
		{
			overridenCritChance = -1;
			overridenCritFactor = -1;

			if (stateMachine != null)
			{
				stateMachine.CommandCompleted -= onStateMachineCompleted;
				stateMachine = null;
			}
		}

		public void Reset()
		{

		}

	}
}
