/*
 * Asks the context to start CommandGrp as a sub group under Identifier. It passes DestroyChilds
 * along, which the owning MiniStateMachine checks to decide whether to kill that group if the
 * context object is destroyed externally. This command finishes immediately instead of waiting for
 * the group to end.
 */
using System;

using UnityEngine;

namespace aldetor.statemachine {
	public class SpawnSubCommandGroupCmd : IStateCmd {
		public CommandGroup CommandGrp;
        public string Identifier;
		public bool DestroyChilds;

		StateMachineContext ctx;

        public SpawnSubCommandGroupCmd() {
        }

		public event Action Finished;

		public StateCmdType Type {
			get {
				return StateCmdType.SpawnSubCommandGroup;
			}
		}

		public void SetContext(StateMachineContext _ctx) {
			ctx = _ctx;
		}

		public void OnEnter() {
			// Skipped when there is no context or group, but Finished still fires, so the sequence
			// does not stall.
			if (ctx != null && CommandGrp != null) {
				ctx.SpawnSubCommandGroup(Identifier, CommandGrp, DestroyChilds);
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
			res.PushInt((int)StateCmdType.SpawnSubCommandGroup);
			res.PushGameObject(CommandGrp);
			res.PushBool(DestroyChilds);
			res.PushString(Identifier);

			return res;
		}

		/// <summary>
		/// Reads in the order Serialize wrote: group reference, DestroyChilds, then Identifier,
		/// which differs from the order the fields are declared.
		/// </summary>
		public void Deserialize(SerializableData _data) {
            CommandGrp = _data.ReadGameObject() as CommandGroup;
			DestroyChilds = _data.ReadBool();
			Identifier = _data.ReadString();
		}

		public IStateCmd Clone() {
			SpawnSubCommandGroupCmd cmd = new SpawnSubCommandGroupCmd();
			cmd.CommandGrp = CommandGrp;
			cmd.DestroyChilds = DestroyChilds;
			cmd.Identifier = Identifier;

			return cmd;
		}
	}
}
