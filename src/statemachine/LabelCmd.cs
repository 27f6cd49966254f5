/*
 * Holds a Label string and has no effect of its own: OnEnter raises Finished at once, and only the
 * label is serialized and cloned.
 */
using System;
using UnityEngine;

namespace aldetor.statemachine
{
	public class LabelCmd : IStateCmd
	{
		public event System.Action Finished;
		
		public StateCmdType Type {
			get { return StateCmdType.Label; }
		}
		
		public string Label;
		
		public void SetContext (StateMachineContext _ctx)
		{
		}
		
		public void OnEnter ()
		{
			if (this.Finished != null)
				this.Finished.Invoke ();
		}
		
		public void OnUpdate (float _dt)
		{
			
		}
		
		public void OnKill ()
		{
			
		}
		
		public void OnDrawGizmo (Transform _transform, bool _selected)
		{
			
		}
		
		public SerializableData Serialize ()
		{
			SerializableData data = new SerializableData (1);
			// The layout is the type tag followed by the label. Deserialize reads only the label,
			// so the tag must already have been read.
			data.PushInt ((int)StateCmdType.Label);
			data.PushString (this.Label);
			return data;
		}

		public void Deserialize (SerializableData _data)
		{
			this.Label = _data.ReadString ();
		}

		public IStateCmd Clone ()
		{
			LabelCmd cmd = new LabelCmd ();
			cmd.Label = this.Label;
			return cmd;
		}
	}
}
