/*
 * Sets or clears a named signal in TutorialManager, as chosen by ActionType, and then raises
 * Finished. The context is stored but never used.
 */
using System;

using UnityEngine;

namespace aldetor.statemachine {
	public class SignalCmd : IStateCmd {
		public enum SignalCmdType {
			Clear,
			Set
		}
		public SignalCmdType ActionType;
		public string Signal;

		StateMachineContext ctx;

		public SignalCmd() {
		}

		public event Action Finished;


		public StateCmdType Type {
			get {
				return StateCmdType.Signal;
			}
		}

		public void SetContext(StateMachineContext _ctx) {
			ctx = _ctx;
		}

		public void OnEnter() {
			// Exactly one branch runs for a valid value; an out-of-range value read from data runs
			// neither, and Finished still fires.
			if (ActionType == SignalCmdType.Clear) {
				TutorialManager.Instance.ClearSignal(Signal);
			}
			if (ActionType == SignalCmdType.Set) {
				TutorialManager.Instance.SetSignal(Signal);
			}

			if (Finished != null) {
				Finished();
			}
		}

		public void OnUpdate(float _dt) {

		}

		public void OnKill() {
		}

		public void OnDrawGizmo(Transform _transform, bool _selected) {

		}

		public SerializableData Serialize() {
			SerializableData res = new SerializableData(1);
			res.PushInt((int)StateCmdType.Signal);
			res.PushInt((int)ActionType);
			res.PushString(Signal);

			return res;
		}

		/// <summary>
		/// Read order mirrors Serialize: action, then signal name.
		/// </summary>
		public void Deserialize(SerializableData _data) {
			ActionType = (SignalCmdType)_data.ReadInt();
			Signal = _data.ReadString();
		}

		public IStateCmd Clone() {
			SignalCmd cmd = new SignalCmd();
			cmd.ActionType = ActionType;
			cmd.Signal = Signal;

			return cmd;
		}
	}
}
