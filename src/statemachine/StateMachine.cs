/*
 * A Unity component that runs its command list as several parallel MiniStateMachines, one per
 * repeat. Each one gets its own cloned commands and context, all rooted at this object's
 * transform. Repeats after the first are staggered by a WaitCmd placed in front of their commands.
 * Completed fires once the count of finished mini machines reaches the repeat count. Boss damage
 * per second is split evenly across repeats, and enemy counts and prefetch needs are derived from
 * the same repeat count.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace aldetor.statemachine {
    [DisallowMultipleComponent]
	public class StateMachine : MonoBehaviour, IPoolingAware {
  
		public bool Repeat;
		public int RepeatCount;
		public float RepeatDelay;

		/// <summary>
		/// -1 means no override; any value of 0 or more replaces the Repeat settings.
		/// </summary>
		int overrideRepeatCount = -1;

		int completedMiniStateMachiens;

		bool isBossGroup;
		double bossDPS;

		public StateCmdList CommandList = new StateCmdList();

		List<MiniStateMachine> stateMachines = new List<MiniStateMachine>();

		public event Action<StateMachine> Completed;

		/// <summary>
		/// The override wins, then RepeatCount when Repeat is set, else a single run; e.g. Repeat
		/// with RepeatCount 3 gives 3, while an override of 0 gives 0 and makes Activate complete
		/// at once.
		/// </summary>
		int getRepeatCount() {
			if (overrideRepeatCount >= 0) {
				return overrideRepeatCount;
            }

			if (Repeat) {
				return RepeatCount;
			}

			return 1;
		}

		public void OverrideRepeatCount(int _count) {
			overrideRepeatCount = _count;
		}

		/// <summary>
		/// Counts one enemy per repeat when at least one SpawnCmd exists, however many SpawnCmds
		/// there are.
		/// </summary>
		public int EnemyCount {
			get {
				bool hasSpawnCmd = false;
				for(int i = 0; i < CommandList.Commands.Count; i++) {
					if (CommandList.Commands[i] as SpawnCmd != null) {
						hasSpawnCmd = true;
						break;
					}	
				}

				if (hasSpawnCmd) {
					return getRepeatCount();
				}

				return 0;
            }
		}

		/// <summary>
		/// One entry per SpawnCmd, each requesting as many instances as there are repeats.
		/// </summary>
		public List<PrefetchInfo> GetPrefatchables() {
			List<PrefetchInfo> info = new List<PrefetchInfo>();

			for (int i = 0; i < CommandList.Commands.Count; i++) {
				SpawnCmd cmd = CommandList.Commands[i] as SpawnCmd;
				if (cmd != null) {
					info.Add(new PrefetchInfo { Prefab = cmd.Prefab, Count = getRepeatCount() });
				}
			}

			return info;
		}

		public void SetBossGroup(bool _isBoss, double _bossDps) {
			isBossGroup = _isBoss;

			if (isBossGroup) {
				bossDPS = _bossDps; ;
			} else {
				bossDPS = 0;
			}
		}

		public void Activate() {
			int repeatCount = getRepeatCount();
			// With zero repeats no mini machine would ever report back, so completion is signalled
			// here.
			if (repeatCount == 0) {
				if(Completed != null) {
					Completed(this);
                }

				return;
			}

			for (int i = 0; i < repeatCount; i++) {

				List<IStateCmd> cmdList = new List<IStateCmd>();

				if (i > 0) {
					// The wait grows with the index: with RepeatDelay 0.5, runs 0, 1 and 2 wait 0,
					// 0.5 and 1.0, and run 0 gets no WaitCmd at all.
					cmdList.Add(new WaitCmd() { Duration = i * RepeatDelay });
				}

				for (int j = 0; j < CommandList.Commands.Count; j++) {
					cmdList.Add(CommandList.Commands[j].Clone());
				}

				MiniStateMachine sm = new MiniStateMachine(cmdList);
				// Each run gets an equal share; e.g. 300 over 3 repeats gives 100 each.
				// repeatCount is nonzero at this point.
				sm.Context.SetBossGroup(isBossGroup, bossDPS / repeatCount);
				stateMachines.Add(sm);
				// Subscribes before Activate because a machine whose commands all finish
				// synchronously completes inside Activate.
				sm.CommandCompleted += onMiniStateMachineCompleted;

				sm.Activate(transform);
			}
		}

		void onMiniStateMachineCompleted(MiniStateMachine _miniStateMachine) {
			_miniStateMachine.CommandCompleted -= onMiniStateMachineCompleted;

			completedMiniStateMachiens++;
			// Compared against the current repeat count, so an override set after Activate moves
			// the completion threshold.
			if (completedMiniStateMachiens >= getRepeatCount()) {
				if (Completed != null) {
					Completed(this);
				}
			}
		}
		
		void Update () {
			for(int i = 0; i < stateMachines.Count; i++) {
				stateMachines[i].Update(TimeManager.DeltaTime);
			}
		}

		public void MakeInvincible(bool _val) {
			for(int i = 0; i < stateMachines.Count; i++) {
				stateMachines[i].MakeInvincible(_val);
			}
		}

		public void Kill() {
			for(int i = 0; i < stateMachines.Count; i++) {
				stateMachines[i].Kill();
			}
		}

		public void onObjectReleased(GameObject _releasedObject) {
		}

		/// <summary>
		/// Forgets the mini machines and the completion count so that a later Activate starts
		/// counting from zero.
		/// </summary>
		public void Reset() {
			stateMachines.Clear();
			completedMiniStateMachiens = 0;
		}
	}
}
