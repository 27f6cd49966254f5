/*
 * Calls SelfDestruct on the Destructible component of the context's game object, then raises
 * Finished. It carries no settings, so only the type tag is serialized and Deserialize reads
 * nothing.
 */
using System;

using UnityEngine;

namespace aldetor.statemachine {
	public class SelfDestructCmd : IStateCmd {
		StateMachineContext ctx;

		public SelfDestructCmd() {
		}

		public event Action Finished;


		public StateCmdType Type {
			get {
				return StateCmdType.SelfDestruct;
			}
		}

		public void SetContext(StateMachineContext _ctx) {
			ctx = _ctx;
		}

		public void OnEnter() {
			if(ctx != null) {
				GameObject obj = ctx.ContextGameObject;
				if(obj != null) {
					Destructible d = obj.GetComponent<Destructible>();
					d.SelfDestruct();
				}
			}

			// Raised even when there is no context or object, so the sequence still advances.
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
			res.PushInt((int)StateCmdType.SelfDestruct);

			return res;
		}

		public void Deserialize(SerializableData _data) {
		}

		public IStateCmd Clone() {
			SelfDestructCmd cmd = new SelfDestructCmd();

			return cmd;
		}
	}
}
