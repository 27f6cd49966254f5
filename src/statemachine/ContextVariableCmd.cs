/*
 * Sets, adds to or subtracts from a double stored under VariableName in the state machine context,
 * then finishes. With no context it does nothing but still raises Finished. Serialize writes the
 * type tag, name, action and value, and Deserialize reads them back in that order after the tag.
 */
using System;

namespace aldetor.statemachine
{

	public class ContextVariableCmd : IStateCmd
	{
		public enum ContextVariableAction
		{
			Set,
			Add,
			Subtract
		}

		private StateMachineContext ctx;

		public event System.Action Finished;

		public StateCmdType Type {
			get { return StateCmdType.ContextVariable; }
		}

		public string VariableName;
		public ContextVariableAction Action;
		public double Value;

		public void SetContext (StateMachineContext _ctx)
		{
			this.ctx = _ctx;
		}

		public void OnEnter ()
		{
			if (this.ctx != null) {
				// Set writes the value whatever was stored before, so it creates the variable if
				// needed.
				if (this.Action == ContextVariableAction.Set) {
					this.ctx.StoreVariable (this.VariableName, this.Value);
				}
				if (this.Action == ContextVariableAction.Add) {
					object obj = this.ctx.GetVariable (this.VariableName);
					// Add and Subtract act only on a boxed double. A missing variable or one of
					// another type, such as int, is left unchanged without notice. With 5.0 stored
					// and a Value of 2, Add stores 7.0.
					if (obj is double) {
						this.ctx.StoreVariable (this.VariableName, ((double)obj) + this.Value);
					}
				}
				if (this.Action == ContextVariableAction.Subtract) {
					object obj = this.ctx.GetVariable (this.VariableName);
					if (obj is double) {
						this.ctx.StoreVariable (this.VariableName, ((double)obj) - this.Value);
					}
				}
			}
			
			if (this.Finished != null)
				this.Finished.Invoke ();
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
			data.PushInt ((int)StateCmdType.ContextVariable);
			data.PushString (this.VariableName);
			data.PushInt ((int)this.Action);
			data.PushDouble (this.Value);
			return data;
		}

		public void Deserialize (SerializableData _data)
		{
			// The order of these reads must mirror the pushes in Serialize after the type tag.
			this.VariableName = _data.ReadString ();
			this.Action = (ContextVariableAction)_data.ReadInt ();
			this.Value = _data.ReadDouble ();
		}

		public IStateCmd Clone ()
		{
			ContextVariableCmd cmd = new ContextVariableCmd ();
			cmd.VariableName = this.VariableName;
			cmd.Action = this.Action;
			cmd.Value = this.Value;
			return cmd;
		}
	}
}
