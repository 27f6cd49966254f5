/*
 * Runs one list of state commands in order for a single instance. Each command's Finished event
 * advances to the next index, and a JumpSignal from the context moves execution to a matching
 * LabelCmd. Running past the end stops the machine and cleans up the context object. Sub command
 * groups started through the context are tracked in referencedCommandGroups and hold back
 * completion until they end. CommandCompleted fires only when the machine is inactive and no sub
 * groups remain, whether it got there by reaching the end, by Kill or by the context object being
 * destroyed externally.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace aldetor.statemachine {
    public class MiniStateMachine {
		/// <summary>
		/// Pairs a running sub group handler with the id it was started under, and records whether
		/// it must be killed when the context object is destroyed externally.
		/// </summary>
		public class SubCmdGroupInfo {
			CommandGroupHandler handler;
			bool destroyChilds;
			string id;

			public SubCmdGroupInfo(string _id, CommandGroupHandler _handler, bool _destroychilds) {
				id = _id;
				handler = _handler;
				destroyChilds = _destroychilds;
			}

			public CommandGroupHandler Handler { get { return handler; } }
			public bool DestroyChilds { get { return destroyChilds; } }
			public string Id { get { return id; } }
        }

		List<IStateCmd> commands;

		StateMachineContext context;

		/// <summary>
		/// -1 means no command has been entered yet or the machine is stopped; the first advance
		/// moves it to 0.
		/// </summary>
		int stateIdx = -1;

		bool activated = false;

		public List<SubCmdGroupInfo> referencedCommandGroups = new List<SubCmdGroupInfo>();

		public MiniStateMachine(List<IStateCmd> _commands) {
			commands = _commands;
			context = new StateMachineContext();
		}

		public StateMachineContext Context {
			get {
				return context;
			}
		}

		public event Action<MiniStateMachine> CommandCompleted;

		/// <summary>
		/// Context handlers are attached before triggerNextState so that events raised during the
		/// first command's OnEnter are already handled.
		/// </summary>
		public void Activate(Transform _transform) {
			context.JumpSignal += onJumpSignal;

			context.NewSubCommandGroup += onNewSubCommandGroup;
			context.SetCheckSubGroupDelegate(checkSubGroupState);

			context.SetTransform(_transform);

			context.ObjectDestroyedExternally += onContextObjectDestroyedExternally;

			activated = true;

			triggerNextState();
		}

		/// <summary>
		/// True while a sub group with this id is still tracked; entries are removed on completion,
		/// so false means finished or never started.
		/// </summary>
		bool checkSubGroupState(string _id) {
			for(int i = 0; i < referencedCommandGroups.Count; i++) {
				if (referencedCommandGroups[i].Id == _id) {
					return true;
				}
			}

			return false;
		}

		void onNewSubCommandGroup(string _id,CommandGroup _commandGroup,bool _destroyChilds) {
			CommandGroupHandler cgh = new CommandGroupHandler();
			cgh.GroupCompleted += onSubCommandGroupCompleted;
			// The group starts right away; its end is reported through GroupCompleted, not through
			// the empty callback.
			cgh.ActivateGroup(_commandGroup, -1, () => { });

			SubCmdGroupInfo sgi = new SubCmdGroupInfo(_id, cgh, _destroyChilds);
			referencedCommandGroups.Add(sgi);
		}

		void onSubCommandGroupCompleted(CommandGroupHandler _commandGroupHandler) {
			_commandGroupHandler.GroupCompleted -= onSubCommandGroupCompleted;

			int foundIdx = -1;
			for (int i = 0; i < referencedCommandGroups.Count; i++) {
				// Matching is by handler rather than by id, so groups sharing an id are told
				// apart; only the first match is removed.
				if (referencedCommandGroups[i].Handler.Equals(_commandGroupHandler)) {
					foundIdx = i;
                    break;
                }
			}

			if (foundIdx >= 0) {
				referencedCommandGroups.RemoveAt(foundIdx);
			}

			// Finishing the last sub group can be what finally lets an already stopped machine
			// report completion.
			SignalCompletion();
		}

		void onJumpSignal(string _jumpLabel) {
			triggerNextState_inernal(_jumpLabel);
        }

		void onContextObjectDestroyedExternally() {
			StopStateMachine();

			List<int> subGroupsToRemove = new List<int>();

			for (int i = 0; i < referencedCommandGroups.Count; i++) {
				if (referencedCommandGroups[i].DestroyChilds) {
					subGroupsToRemove.Add(i);
					referencedCommandGroups[i].Handler.GroupCompleted -= onSubCommandGroupCompleted;
					referencedCommandGroups[i].Handler.KillActiveGroup(() => { });
				}
			}

			// Removes in reverse order so earlier removals do not shift indices still pending;
			// e.g. for indices 0 and 2, removing 2 first leaves 0 valid.
			for (int i = subGroupsToRemove.Count - 1; i >= 0; i--) {
				referencedCommandGroups.RemoveAt(subGroupsToRemove[i]);
			}

			SignalCompletion();
		}

		/// <summary>
		/// Detaches from the command being left before moving on, so a later Finished from it
		/// cannot advance the machine a second time.
		/// </summary>
		void triggerNextState_inernal(string _label) {
			if (stateIdx >= 0) {
				commands[stateIdx].Finished -= triggerNextState;
			}

			stateIdx++;
        

			// With a label, the index is replaced by the last LabelCmd whose Label matches; if
			// none matches, execution just continues with the following command.
			if (_label != null) {
				for(int i = 0; i < commands.Count; i++) {
					if(commands[i] is LabelCmd) {
						LabelCmd lc = (LabelCmd)commands[i];
						if(lc.Label == _label) {
							stateIdx = i;
						}
					}
				}
			}

			// Subscribes before OnEnter because many commands raise Finished synchronously inside
			// OnEnter, which re-enters this method recursively.
			if (stateIdx < commands.Count) {
				commands[stateIdx].Finished += triggerNextState;
				commands[stateIdx].SetContext(context);
				commands[stateIdx].OnEnter();
			} else {
				StopStateMachine();
				context.CleanupObject();
				SignalCompletion();
			}
        }

        void triggerNextState() {
			triggerNextState_inernal(null);
		}

		public void Update(float _dt) {
			if(activated && stateIdx >= 0) {
				commands[stateIdx].OnUpdate(_dt);
			}
		}

		public void MakeInvincible(bool _val) {
			if(referencedCommandGroups.Count > 0) {
				for(int i = 0; i < referencedCommandGroups.Count; i++) {
					referencedCommandGroups[i].Handler.MakeInvincible(_val);
				}
			}

			if (activated) {
				context.MakeInvincible(_val);
			}
		}

		/// <summary>
		/// Kills sub groups first and then the context object. Every command from the current index
		/// onward gets OnKill, so commands not yet reached can still apply effects there;
		/// SetTutorialCmd does this. The machine is stopped and cleaned up here only when
		/// KillGameObject returns false.
		/// </summary>
		public void Kill() {
			if(referencedCommandGroups.Count > 0) {
				for(int i = 0; i < referencedCommandGroups.Count; i++) {
					referencedCommandGroups[i].Handler.GroupCompleted -= onSubCommandGroupCompleted;
					referencedCommandGroups[i].Handler.KillActiveGroup(() => { });
                }
				referencedCommandGroups.Clear();

			}

			if (activated) {
				bool isCleanup = context.KillGameObject();

				if(stateIdx >= 0 && stateIdx < commands.Count) {
					for(int i = stateIdx; i < commands.Count; i++) {
						commands[i].OnKill();
					}
				}

				if (!isCleanup) {
					StopStateMachine();
					context.CleanupObject();
				}
			}

			SignalCompletion();
		}

        /// <summary>
        /// Detaches every command so no Finished can advance the machine any more, then marks it
        /// inactive.
        /// </summary>
        void StopStateMachine() {
            for (int i = 0; i < commands.Count; i++) {
				commands[i].Finished -= triggerNextState;
			}

			stateIdx = -1;
			activated = false;
        }

		void SignalCompletion() {
			// Both conditions must hold, so whichever of the two ends last, the machine or its
			// final sub group, triggers the event.
			if (!activated && referencedCommandGroups.Count <= 0 && CommandCompleted != null) {
				CommandCompleted(this);
            }
		}
    }
}
