/*
 * Writes a boolean tutorial key through TutorialManager; the Set action with the Bool data type is
 * the only combination that acts. The write happens on entry and again in OnKill. Since
 * MiniStateMachine.Kill calls OnKill on commands it has not reached yet, a killed machine still
 * records the key.
 */
using System;

using UnityEngine;

namespace aldetor.statemachine {
	public class SetTutorialCmd : IStateCmd {		
		public enum TutorialDataAction {
			Set
		}
		public TutorialDataAction DataAction;

		public enum TutorialDataType {
			Bool
		}
		public TutorialDataType DataType;

		public string Key;
		public bool BoolVal;

		public SetTutorialCmd() {
		}

		public event Action Finished;


		public StateCmdType Type {
			get {
				return StateCmdType.SetTutorial;
			}
		}

		public void SetContext(StateMachineContext _ctx) {
		}

		void doTutorialAction() {
			// Any other combination does nothing; each enum has one member, so this only filters
			// out values read from data that fall outside them.
			if (DataAction == TutorialDataAction.Set && DataType == TutorialDataType.Bool) {
				TutorialManager.Instance.SetTutorialKey(Key, BoolVal);
			}		
		}

		public void OnEnter() {
			doTutorialAction();

			if(Finished != null) {
				Finished();
			}
		}

		public void OnUpdate(float _dt) {

		}

		public void OnKill() {
			doTutorialAction();
		}

		public void OnDrawGizmo(Transform _transform, bool _selected) {

		}

		public SerializableData Serialize() {
			SerializableData res = new SerializableData(1);
			res.PushInt((int)StateCmdType.SetTutorial);
			res.PushInt((int)DataAction);
			res.PushInt((int)DataType);
			res.PushString(Key);
			res.PushBool(BoolVal);

			return res;
		}

		/// <summary>
		/// Read order mirrors Serialize: action, data type, key, then value.
		/// </summary>
		public void Deserialize(SerializableData _data) {
			DataAction = (TutorialDataAction)_data.ReadInt();
			DataType = (TutorialDataType)_data.ReadInt();
			Key = _data.ReadString();
			BoolVal = _data.ReadBool();
		}

		public IStateCmd Clone() {
			SetTutorialCmd cmd = new SetTutorialCmd();
			cmd.DataAction = DataAction;
			cmd.DataType = DataType;
			cmd.Key = Key;
			cmd.BoolVal = BoolVal;

			return cmd;
		}
	}
}
