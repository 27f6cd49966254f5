/*
 * Bundles the StateMachine components below one object into a pattern that runs and finishes as a
 * unit. Awake caches those machines. Activate gives each one its boss status and DPS share,
 * subscribes to its completion and starts it. Completed fires once every cached machine has
 * reported completion. GetPrefetchables totals the prefabs the machines need, ReduceEnemyCount
 * caps how many enemies the group spawns, and GetNextGroup picks the follow-up group from the
 * first NextGroups entry whose conditions hold.
 */
using System;
using System.Collections.Generic;
using aldetor.balancing;
using aldetor.conditions;
using UnityEngine;

namespace aldetor.statemachine
{

	[DisallowMultipleComponent]
	public class CommandGroup : MonoBehaviour, IPoolingAware
	{

		public enum CommandGroupType
		{
			Default=0,
			Boss=1,
			Tutorial=2,
			Blocked=3,
			GoldChest=4,
			SilverChest=5
		}

		public event System.Action<CommandGroup> Completed;
		
		public CommandGroupType Type;

		/// <summary>
		/// Set in Activate and compared with completedStateMachineCount. Reset zeroes both counters
		/// so a reused group counts from scratch.
		/// </summary>
		private int stateMachineCount;
		private int completedStateMachineCount;
		/// <summary>
		/// Cached once in Awake, so machines added later are not activated, killed or counted.
		/// GetPrefetchables searches afresh instead.
		/// </summary>
		private StateMachine[] stateMachines;
		
		[Header ("Start Conditions")]
		public GameConditionList Conditions = new GameConditionList ();
		
		[Header ("Next Group List")]
		public List<CommandGroupWithCondition> NextGroups = new List<CommandGroupWithCondition> ();

		private void Awake ()
		{
			this.stateMachines = this.GetComponentsInChildren <StateMachine> ();
		}

		public List<PrefetchInfo> GetPrefetchables ()
		{
			StateMachine[] states = this.GetComponentsInChildren <StateMachine> ();
			Dictionary<Prefetchable, int> enemyPrefetches = new Dictionary<Prefetchable, int> ();
			for (int i = 0; i < states.Length; i++) {
				List<PrefetchInfo> prefetches = states [i].GetPrefatchables ();
				for (int j = 0; j < prefetches.Count; j++) {
					PrefetchInfo info = prefetches [j];
					// Counts are summed per prefab across all machines. Two machines that each
					// need 3 of the same prefab yield a single entry with a count of 6.
					if (!enemyPrefetches.ContainsKey (info.Prefab)) {
						enemyPrefetches.Add (info.Prefab, 0);
					}
					enemyPrefetches [info.Prefab] += info.Count;
				}
			}
			List<PrefetchInfo> result = new List<PrefetchInfo> ();

			foreach (KeyValuePair<Prefetchable, int> item in enemyPrefetches) {
				result.Add (new PrefetchInfo () {
					Prefab = item.Key,
					Count = item.Value
				});
			}

			return result;
		}

		public void Activate ()
		{
			this.stateMachineCount = this.stateMachines.Length;
			int totalEnemyCount = 0;
			for (int i = 0; i < this.stateMachines.Length; i++) {
				totalEnemyCount += this.stateMachines [i].EnemyCount;
			}
			for (int i = 0; i < this.stateMachines.Length; i++) {
				if (this.Type == CommandGroupType.Boss) {
					//calculate dps for my share of enemies
					double secBossDps = SectorBalancing.Instance.GetBossDPS (GameProgressManager.Instance.CurrentSector);
					// Each machine's share of the sector boss DPS is proportional to its enemies.
					// With 2 and 6 enemies, the machines get 0.25 and 0.75 of it.
					float fraction = this.stateMachines [i].EnemyCount / (float)totalEnemyCount;
					this.stateMachines [i].SetBossGroup (true, secBossDps * fraction);
				} else {
					this.stateMachines [i].SetBossGroup (false, 0d);
				}
				// The handler is subscribed before Activate, so a machine that completes during
				// Activate is still counted.
				this.stateMachines [i].Completed += this.onStateMachineCompleted;
				this.stateMachines [i].Activate ();
			}
		}

		private void onStateMachineCompleted (StateMachine _stateMachine)
		{
			// Unsubscribing stops a machine that completes again from being counted twice for this
			// activation.
			_stateMachine.Completed -= this.onStateMachineCompleted;
			this.completedStateMachineCount++;
			// With no state machines, no completion callback ever arrives, so Completed is never
			// raised.
			if (this.completedStateMachineCount >= this.stateMachineCount &&
				this.Completed != null) {
				this.Completed.Invoke (this);
			}
		}

		public void MakeInvincible (bool _val)
		{
			for (int i = 0; i < stateMachines.Length; i++) {
				this.stateMachines [i].MakeInvincible (_val);
			}
		}

		public void Kill ()
		{
			for (int i = 0; i < this.stateMachines.Length; i++) {
				this.stateMachines [i].Kill ();
			}
		}

		public void onObjectReleased (GameObject _releasedObject)
		{

		}

		public void Reset ()
		{
			this.stateMachineCount = 0;
			this.completedStateMachineCount = 0;
		}

		public void ReduceEnemyCount (int _count)
		{
			int totalCount = 0;
			//count enemies
			for (int i = 0; i < stateMachines.Length; i++) {
				totalCount += this.stateMachines [i].EnemyCount;
			}
			//only need to handle this when we actually want to kill max and have more enemies
			if (totalCount > _count) {
				int countLeft = _count;
				//do the count reduction
				for (int i = 0; i < stateMachines.Length; i++) {
					if (stateMachines [i].EnemyCount <= countLeft) {
						countLeft -= stateMachines [i].EnemyCount;
					} else {
						stateMachines [i].OverrideRepeatCount (countLeft);
						countLeft = 0;
					}
				}
			}
		}
		
		public CommandGroup GetNextGroup ()
		{
			// Entries are checked in list order, and the first one whose conditions hold wins.
			// Null means no follow-up group.
			for (int i = 0; i < NextGroups.Count; i++) {
				if (NextGroups [i].ConditionMatched) {
					return NextGroups [i].NextGroup;
				}
			}
			return null;
		}
		
		public void OnDrawGizmos ()
		{
			Vector3 pos = this.transform.position;
			
			float borderXLeft = -20.44f;
			float borderXRight = 20.44f;
		
			float borderSourceZLeft = -27.3f;
			float borderSourceZRight = 27.3f;

			float borderZ = -20.59f ;
			float bossZ = 52.19f;
			
			
			// Draws an outline around the group's position in the editor: horizontal lines at z 0,
			// bossZ and borderZ, and vertical lines at both pairs of x borders.
			Gizmos.color = new Color (60f / 255f, 100f / 255f, 150f / 255f);
			
			Gizmos.DrawLine (pos + new Vector3 (borderSourceZLeft, 0f, 0f), pos + new Vector3 (borderSourceZRight, 0f, 0f));
			Gizmos.DrawLine (pos + new Vector3 (borderSourceZLeft, 0f, bossZ), pos + new Vector3 (borderSourceZRight, 0f, bossZ));
			Gizmos.DrawLine (pos + new Vector3 (borderSourceZLeft, 0f, borderZ), pos + new Vector3 (borderSourceZRight, 0f, borderZ));
			Gizmos.DrawLine (pos + new Vector3 (borderXLeft, 0f, borderZ), pos + new Vector3 (borderXLeft, 0f, bossZ));
			Gizmos.DrawLine (pos + new Vector3 (borderSourceZLeft, 0f, borderZ), pos + new Vector3 (borderSourceZLeft, 0f, bossZ));
			Gizmos.DrawLine (pos + new Vector3 (borderXRight, 0f, borderZ), pos + new Vector3 (borderXRight, 0f, bossZ));
			Gizmos.DrawLine (pos + new Vector3 (borderSourceZRight, 0f, borderZ), pos + new Vector3 (borderSourceZRight, 0f, bossZ));
		}
	}
}
