/*
 * Instantly toggles a global game setting: time flow, touch input, automatic enemy spawning,
 * objectives or flying chests. OnEnter applies the chosen action and raises Finished right away.
 * OnKill applies the same action again but does not raise Finished. No context is needed, so
 * SetContext ignores its argument.
 */
using System;
using UnityEngine;
using aldetor.ui;
using aldetor.util;
using aldetor.objectives;

namespace aldetor.statemachine
{

	public class ChangeGameStateCmd : IStateCmd
	{
		public enum ChangeGameStateAction
		{
			PauseGame,
			ResumeGame,
			DisableTouch,
			EnableTouch,
			DisableEnemySpawn,
			EnableEnemySpawn,
			ActivateObjectives,
			ActivateFlyingChests
		}

		public event System.Action Finished;

		public StateCmdType Type {
			get { return StateCmdType.ChangeGameState; }
		}
		
		public ChangeGameStateAction Action;

		public void SetContext (StateMachineContext _ctx)
		{

		}

		private void doAction ()
		{
			if (this.Action == ChangeGameStateAction.PauseGame) {
				// Fades the time factor to 0 over 0.3 with cubic-out easing. ResumeGame fades it
				// back to 1 in the same way.
				TimeManager.Instance.FadeTimeFactor (0f, 0.3f, SplineEasing.CubicOut);
			}
			if (this.Action == ChangeGameStateAction.ResumeGame) {
				TimeManager.Instance.FadeTimeFactor (1f, 0.3f, SplineEasing.CubicOut);
			}
			if (this.Action == ChangeGameStateAction.DisableTouch) {
				TouchController.Instance.IgnoreTouches ();
			}
			if (this.Action == ChangeGameStateAction.EnableTouch) {
				TouchController.Instance.EnableTouches ();
			}
			if (this.Action == ChangeGameStateAction.DisableEnemySpawn) {
				LevelContext ctx = LevelContext.Instance;
				// Without a LevelContext, spawning is left as it is and only a log line is
				// written. EnableEnemySpawn below behaves the same.
				if (ctx != null) {
					ctx.DisableAutoTrigger ();
				} else {
					Debug.Log ("No ctx");
				}
			}
			if (this.Action == ChangeGameStateAction.EnableEnemySpawn) {
				LevelContext ctx = LevelContext.Instance;
				if (ctx != null) {
					ctx.EnableAutoTrigger ();
				} else {
					Debug.Log ("No ctx");
				}
			}
			if (this.Action == ChangeGameStateAction.ActivateObjectives) {
				ObjectivesManager.Instance.Activate ();
			}
			if (this.Action == ChangeGameStateAction.ActivateFlyingChests) {
				InstantBoostManager.Instance.ActivateChests ();
			}
		}

		public void OnEnter ()
		{
			this.doAction ();
			if (this.Finished != null)
				this.Finished.Invoke ();
		}
		
		public void OnUpdate (float _dt)
		{
			
		}
		
		public void OnKill ()
		{
			// Applies the action again without raising Finished. For example, a PauseGame command
			// that is killed still pauses.
			this.doAction ();
		}
		
		public void OnDrawGizmo (Transform _transform, bool _selected)
		{
			
		}

		public SerializableData Serialize ()
		{
			SerializableData data = new SerializableData (1);
			data.PushInt ((int)StateCmdType.ChangeGameState);
			data.PushInt ((int)this.Action);
			return data;
		}

		public void Deserialize (SerializableData _data)
		{
			// Expects the type tag to have been read already, as in Serialize's layout.
			this.Action = (ChangeGameStateAction)_data.ReadInt ();
		}

		public IStateCmd Clone ()
		{
			ChangeGameStateCmd cmd = new ChangeGameStateCmd ();
			cmd.Action = this.Action;
			return cmd;
		}
	}
}
