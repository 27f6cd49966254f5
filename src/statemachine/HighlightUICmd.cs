/*
 * Turns the tutorial highlight of the UI element named ButtonName on or off through
 * TutorialManager, then finishes immediately. OnKill applies the same highlight state again
 * without raising Finished. No context is used, and the serialized layout is the type tag, the
 * name and the flag.
 */
using System;
using aldetor.ui;
using UnityEngine;

namespace aldetor.statemachine
{

	public class HighlightUICmd : IStateCmd
	{
		public event System.Action Finished;
		
		public StateCmdType Type {
			get { return StateCmdType.HighlightUI; }
		}

		public bool Highlight;
		public string ButtonName;

		public void SetContext (StateMachineContext _ctx)
		{
			
		}

		private void doHighlight ()
		{
			// The same call serves both directions: Highlight selects on or off.
			TutorialManager.Instance.HighlightTutorialUI (this.ButtonName, this.Highlight);
		}
		
		public void OnEnter ()
		{
			this.doHighlight ();
			if (this.Finished != null)
				this.Finished.Invoke ();
		}
		
		public void OnUpdate (float _dt)
		{
			
		}
		
		public void OnKill ()
		{
			this.doHighlight ();		
		}
		
		public void OnDrawGizmo (Transform _transform, bool _selected)
		{
			
		}

		public SerializableData Serialize ()
		{
			SerializableData data = new SerializableData (1);
			data.PushInt ((int)StateCmdType.HighlightUI);
			data.PushString (this.ButtonName);
			data.PushBool (this.Highlight);
			return data;
		}

		public void Deserialize (SerializableData _data)
		{
			// The type tag must already have been read, matching the order in Serialize.
			this.ButtonName = _data.ReadString ();
			this.Highlight = _data.ReadBool ();
		}

		public IStateCmd Clone ()
		{
			HighlightUICmd cmd = new HighlightUICmd ();
			cmd.ButtonName = this.ButtonName;
			cmd.Highlight = this.Highlight;
			return cmd;
		}
	}
}
