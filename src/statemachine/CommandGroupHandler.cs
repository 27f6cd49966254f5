/*
 * Runs at most one CommandGroup at a time through the states NoGroupActive, PrefetchingGroup and
 * GroupActive, with Killing able to interrupt either of the last two. ActivateGroup instantiates
 * the group through CommandGroupHelper and activates it only after prefetching completes. Calls
 * that arrive during prefetching, such as MakeInvincible, are queued in afterPrefetchActions and
 * replayed first. A kill request made during prefetching is held until the clone exists, and then
 * it destroys the clone instead of activating it. Normal completion destroys the clone, returns to
 * NoGroupActive and raises GroupCompleted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.statemachine
{
	public class CommandGroupHandler
	{

		public enum HandlerState
		{
			NoGroupActive,
			PrefetchingGroup,
			GroupActive,
			Killing
		}

		public event System.Action<CommandGroupHandler> GroupCompleted;

		public HandlerState State {
			get {
				return this.state;
			}
		}

		public CommandGroup CurrentGroup {
			get {
				return this.currentGroup;
			}
		}

		private HandlerState state;

		private CommandGroup currentGroup;

		private System.Action killCallback;

		public void ActivateGroup (CommandGroup _grp, int _reducedCount, System.Action _callback)
		{
			// A request made while the handler is busy is dropped with a warning, and its callback
			// is never invoked.
			if (this.state != HandlerState.NoGroupActive) {
				Debug.LogWarning ("Trying to Actviate Group " + _grp.name + "(" + _grp.Type + ") while state is: " + this.state);
				return;
			}
			this.state = HandlerState.PrefetchingGroup;

			CommandGroupHelper.InstantiateGroup (_grp, (CommandGroup _group) => {
				this.currentGroup = _group;	
				// A kill arrived during prefetching. Queued calls are discarded, the clone is
				// destroyed and the kill callback runs. The activation callback is never invoked.
				if (this.state == HandlerState.Killing) {
					this.afterPrefetchActions.Clear ();
					this.processKillAction ();
				} else {
					if (this.afterPrefetchActions.Count > 0) {
						// Queued calls are replayed before Activate, so settings like
						// invincibility apply from the group's start.
						for (int i = 0; i < this.afterPrefetchActions.Count; i++) {
							this.afterPrefetchActions [i].Invoke ();
						}
						this.afterPrefetchActions.Clear ();
					}
					this.state = HandlerState.GroupActive;
					_group.Completed += this.onGroupCompleted; 
					// A negative _reducedCount means the enemy count is left uncapped.
					if (_reducedCount >= 0) {
						_group.ReduceEnemyCount (_reducedCount);
					}
					_group.Activate ();
					_callback ();
				}
			});
		}

		private List<System.Action> afterPrefetchActions = new List<System.Action> ();

		private void onGroupCompleted (CommandGroup _commandGroup)
		{
			// Only the current group's completion is acted on. Events from any other group are
			// only logged.
			if (_commandGroup.GetInstanceID () != this.currentGroup.GetInstanceID ()) {
				Debug.LogWarning ("Got completion event from wrong command group: Expected: " + this.currentGroup.name + "  Got: " + _commandGroup.name);
			} else {
				_commandGroup.Completed -= this.onGroupCompleted;
				// During a kill, the group's completion finishes the kill, and GroupCompleted is
				// not raised.
				if (this.state == HandlerState.Killing) {
					this.processKillAction ();
				} else {
					if (this.currentGroup != null && this.currentGroup.gameObject != null) {
						GameObject.Destroy (this.currentGroup.gameObject);
					}
					this.currentGroup = null;
					this.state = HandlerState.NoGroupActive;
					if (this.GroupCompleted != null) {
						this.GroupCompleted (this);
					}
				}
			}
		}

		public void MakeInvincible (bool _val)
		{
			if (this.currentGroup != null) {
				this.currentGroup.MakeInvincible (_val);
			} else if (this.state == HandlerState.PrefetchingGroup) {
				this.afterPrefetchActions.Add (() => {
					this.MakeInvincible (_val);
				});
			}
		}

		public void KillActiveGroup (System.Action _callback)
		{
			if (this.state == HandlerState.PrefetchingGroup) {
				//to kill it we have to wait until prefetch completed...
				this.state = HandlerState.Killing;
				//and then kill it 
				this.killCallback = _callback;
			} else if (this.state == HandlerState.GroupActive) {
				this.state = HandlerState.Killing;
				this.killCallback = _callback;
				// The kill finishes once the group raises Completed, which routes to
				// processKillAction through onGroupCompleted.
				this.currentGroup.Kill ();
			} else if (this.state == HandlerState.Killing) {
				//already killing, this callback will be called when killing is finished (subsequent calls will overwrite this one)
				this.killCallback = _callback;
			} else {
				//we can callback right away
				_callback ();
			}
		}

		private void processKillAction ()
		{
			// Unity defers Destroy until the end of the frame, but currentGroup is cleared
			// immediately.
			if (this.currentGroup != null) {
				GameObject.Destroy (this.currentGroup.gameObject);
				this.currentGroup = null;
			}
			this.state = HandlerState.NoGroupActive;
			System.Action callback = this.killCallback;
			this.killCallback = null;
			//since we set it to null -> add a new callback from the group kill while callback will not call a new kill
			callback ();
		}
	}
}
