/*
 * Conditional branch for a state machine. When Condition holds for the context, it asks the
 * context to jump to JumpLabel. Otherwise it raises Finished so the next command runs. Finished is
 * not raised on a jump, so the context is left to continue execution from the label.
 */
using System;
using aldetor.conditions;

namespace aldetor.statemachine
{
	public class JumpCmd : IStateCmd
	{
		public event System.Action Finished;
		
		public string JumpLabel;
		
		private StateMachineContext ctx;
		
		public GameConditionList Condition = new GameConditionList ();
		
		public StateCmdType Type {
			get { return StateCmdType.Jump; }
		}
		
		public void SetContext (StateMachineContext _ctx)
		{
			this.ctx = _ctx;
		}
		
		public void OnEnter ()
		{
			if (this.Condition.Evaluate (this.ctx)) {
				// SetContext must have been called first, because both the evaluation and the jump
				// use ctx.
				this.ctx.Jump (this.JumpLabel);
			} else {
				if (this.Finished != null)
					this.Finished.Invoke ();
			}
		}
		
		public void OnUpdate (float _dt)
		{
			
		}
		
		public void OnKill ()
		{
			
		}
		
		public void OnDrawGizmo (UnityEngine.Transform _transform, bool _selected)
		{
			
		}
		
		public SerializableData Serialize ()
		{
			SerializableData data = new SerializableData (1);
			data.PushInt ((int)StateCmdType.Jump);
			data.PushString (this.JumpLabel);
			// The conditions are written after the label, and Deserialize reads them in the same
			// order.
			this.Condition.SerializeTo (data);
			return data;
		}

		public void Deserialize (SerializableData _data)
		{
			this.JumpLabel = _data.ReadString ();
			this.Condition.DeserializeFrom (_data);
		}

		public IStateCmd Clone ()
		{
			JumpCmd cmd = new JumpCmd ();
			cmd.JumpLabel = this.JumpLabel;
			// The clone shares the same GameConditionList instance as the original, so changing
			// the conditions of one changes both.
			cmd.Condition = this.Condition;
			return cmd;
		}
	}
}
