/*
 * Takes an instance of Prefab from the object pool at the world origin with identity rotation and
 * hands it to the context as its game object, then finishes at once. Later commands in the same
 * machine, such as the weapon and spline commands, act on that object through the context.
 */
using System;

using UnityEngine;

namespace aldetor.statemachine {
    public class SpawnCmd : IStateCmd {
		public Prefetchable Prefab;

		StateMachineContext ctx;

        public SpawnCmd() {
        }

		public event Action Finished;

		public StateCmdType Type {
			get {
				return StateCmdType.Spawn;
			}
		}

		public void SetContext(StateMachineContext _ctx) {
            ctx = _ctx;
		}

		public void OnEnter() {
			GameObject obj = PooledObjectManager.Instance.GetObject(Prefab, Vector3.zero, Quaternion.identity);
			ctx.SetGameObject(obj, false, true);

			// Raised in the same call, so the next command can already use the spawned object.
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
			res.PushInt((int)StateCmdType.Spawn);
			res.PushGameObject(Prefab);

			return res;
		}

		public void Deserialize(SerializableData _data) {
		   Prefab = _data.ReadGameObject() as Prefetchable;
		}

		public IStateCmd Clone() {
			SpawnCmd cmd = new SpawnCmd();
			cmd.Prefab = Prefab;

			return cmd;
		}
	}
}
