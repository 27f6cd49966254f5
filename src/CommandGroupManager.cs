/*
 * Runs level and boss enemy groups through one CommandGroupHandler and reports their completion
 * through events. Level groups create a DPSCounter sized from sector balancing: Update advances
 * its time and CommitDamage feeds it, so that IsDamageAllowedForGroup can gate damage, while boss
 * groups skip that gate. Completion handlers are subscribed only when the handler's activation
 * callback runs, and each unsubscribes itself when it first fires.
 */
using UnityEngine;
using System;
using aldetor.statemachine;
using aldetor.balancing;
using aldetor.config;
using aldetor.util;

namespace aldetor
{
public class CommandGroupManager: MonoBehaviour
{
		private static CommandGroupManager instance;
		public static CommandGroupManager Instance {
				get {
						return instance;
				}
		}

		public event Action CommandGroupCompleted;
		public event Action<bool> BossGroupCompleted;

		private CommandGroupHandler groupHandler = new CommandGroupHandler ();

		public CommandGroupHandler.HandlerState CurrentState {
				get {
						return groupHandler.State;
				}
		}

		void Awake ()
		{
				// A second component in the scene destroys its own GameObject and keeps the
				// existing instance.
				if (instance != null && instance.GetInstanceID () != GetInstanceID ()) {
						Destroy (gameObject);
						return;
				}
				instance = this;
		}
	
		void OnDestroy ()
		{	
				// Clears the static reference only if this component is the registered instance.
				if (instance != null && instance.GetInstanceID () == GetInstanceID ()) {
						instance = null;
				}
		}
	
		private DPSCounter dpsCounter;
		void Update ()
		{
				if (dpsCounter != null) {
						// Uses TimeManager.DeltaTime rather than Unity's frame time.
						dpsCounter.IncrementTime (TimeManager.DeltaTime);
				}
		}

		public void CommitDamage (double _damage)
		{
				if (dpsCounter != null) {
						dpsCounter.CommitDamage (_damage);
				}
		}

		public bool IsDamageAllowedForGroup (double _damage)
		{
				// Boss groups always accept damage, regardless of the DPS counter.
				if (groupHandler.CurrentGroup != null && groupHandler.CurrentGroup.Type == CommandGroup.CommandGroupType.Boss) {
						return true;
				}

				if (dpsCounter != null) {
						return dpsCounter.IsDamgeAllowed (_damage);
				}

				// Before the first level group has started there is no counter, so damage is
				// refused.
				return false;
		}

		public void TriggerLevelGroup (CommandGroup _overwriteGroup = null)
		{
				CommandGroup group = _overwriteGroup;
				if (group == null) {
						group = CommandGroupHelper.Instance.GetRandomLevelGroup ();
				}

				if (group != null) {
						// -1 is passed after a failed boss; otherwise the sector's remaining enemy
						// count is carried over.
						int currentEnemyCount = -1;
						if (!GameProgressManager.Instance.LastBossFailed) {
								currentEnemyCount = GameProgressManager.Instance.LeftEnemiesInSector;
						}

						groupHandler.ActivateGroup (group, currentEnemyCount, () => {
								int sector = GameProgressManager.Instance.CurrentSector;
								// A fresh counter is created for every level group, using the
								// current sector's enemy DPS.
								dpsCounter = new DPSCounter (SectorBalancing.Instance.GetEnemyDPS (sector));
								ShipManager.Instance.PlayerShip.SetInvincibleMode (false);

								groupHandler.GroupCompleted += onCommandGroupCompleted;
						});
				}
		}

		private void onCommandGroupCompleted (CommandGroupHandler _groupHandler)
		{
				groupHandler.GroupCompleted -= onCommandGroupCompleted;

				if (CommandGroupCompleted != null) {
						CommandGroupCompleted ();
				}
		}

		public void TriggerBossGroup ()
		{
				int sector = GameProgressManager.Instance.CurrentSector;
				CommandGroup group = SectorBalancing.Instance.GetBoss (sector);

				groupHandler.ActivateGroup (group, -1, () => {
						ShipManager.Instance.PlayerShip.SetInvincibleMode (false);
						groupHandler.GroupCompleted += onBossGroupCompleted;
				});
		}

		private void onBossGroupCompleted (CommandGroupHandler _handler)
		{
				groupHandler.GroupCompleted -= onBossGroupCompleted;

				// The player is made invincible after a boss group completes, if a player ship
				// exists.
				if (ShipManager.Instance.PlayerShip != null) {
						ShipManager.Instance.PlayerShip.SetInvincibleMode (true);
				}

				if (BossGroupCompleted != null) {
						BossGroupCompleted (true);
				}
		}

		public void MakeGroupInvincible (bool _val)
		{
				groupHandler.MakeInvincible (_val);
		}

		public void KillActiveGroup (Action _callback)
		{
				// Removing a handler that is not subscribed does nothing, so both can be removed
				// without tracking which group is active.
				groupHandler.GroupCompleted -= onBossGroupCompleted;
				groupHandler.GroupCompleted -= onCommandGroupCompleted;
				groupHandler.KillActiveGroup (_callback);
		}
}
}
