/*
 * Runs one laser action when the state is entered. It looks up a LaserWeapon component on the
 * context's game object and activates, deactivates or retargets its beam, as chosen by ActionType.
 * It then raises Finished at once, so the owning machine moves on within the same call. Serialize
 * writes the command type tag and then the action as an int. Deserialize reads only the action,
 * because StateCmdList has already read the tag to choose this class.
 */
using System;

namespace aldetor.statemachine {
	public class LaserBeamCmd : IStateCmd {

		public enum LaserBeamCmdType {
			Activate,
			Deactivate,
			Retarget
		}
		public LaserBeamCmdType ActionType;

		StateMachineContext ctx;

		public LaserBeamCmd() {
		}

		public event Action Finished;


		public StateCmdType Type {
			get {
				return StateCmdType.LaserBeam;
			}
		}

		public void SetContext(StateMachineContext _ctx) {
			ctx = _ctx;
		}

		public void OnEnter() {
			if (ctx != null) {
				UnityEngine.GameObject obj = ctx.ContextGameObject;
				if (obj != null) {
					LaserWeapon lw = obj.GetComponent<LaserWeapon>();
					if (lw != null) {
						if (ActionType == LaserBeamCmdType.Activate) {
							lw.ActivateBeam();
						}
						if (ActionType == LaserBeamCmdType.Deactivate) {
							lw.DeactivateBeam();
						}
						if (ActionType == LaserBeamCmdType.Retarget) {
							lw.Retarget();
						}
					}
				}
			}

			// Raised even when the context, object or weapon is missing, so the sequence still
			// advances past this command.
			if (Finished != null) {
				Finished();
			}
		}

		public void OnUpdate(float _dt) {
		}

		public void OnKill() {
		}

		public void OnDrawGizmo(UnityEngine.Transform _transform, bool _selected) {
		}

		public SerializableData Serialize() {
			SerializableData res = new SerializableData(1);
			res.PushInt((int)StateCmdType.LaserBeam);
			res.PushInt((int)ActionType);

			return res;
		}

		public void Deserialize(SerializableData _data) {
			ActionType = (LaserBeamCmdType)_data.ReadInt();
		}

		public IStateCmd Clone() {
			LaserBeamCmd cmd = new LaserBeamCmd();
			cmd.ActionType = ActionType;

			return cmd;
		}
	}
}
