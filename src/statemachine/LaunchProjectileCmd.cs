/*
 * Runs one shot when the state is entered: it asks the ProjectileWeapon on the context's game
 * object to shoot from LaunchTransform, then raises Finished immediately. The launch transform
 * goes through the object-reference path of SerializableData and is cast back to Transform on
 * load. If the stored reference is not a Transform, that cast yields null.
 */
using System;

using UnityEngine;

namespace aldetor.statemachine {
	public class LaunchProjectileCmd : IStateCmd {

		public Transform LaunchTransform;

		StateMachineContext ctx;

		public LaunchProjectileCmd() {
		}

		public event Action Finished;


		public StateCmdType Type {
			get {
				return StateCmdType.LaunchProjectile;
			}
		}

		public void SetContext(StateMachineContext _ctx) {
			ctx = _ctx;
		}

		public void OnEnter() {
			if(ctx != null) {
				GameObject obj = ctx.ContextGameObject;
				if(obj != null) {
					ProjectileWeapon pw = obj.GetComponent<ProjectileWeapon>();
					if(pw != null) {
						pw.Shoot(LaunchTransform);
					}
				}
			}

            // Raised whether or not a weapon was found, so the owning machine always advances.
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
			res.PushInt((int)StateCmdType.LaunchProjectile);
			res.PushGameObject(LaunchTransform);

			return res;
		}

		public void Deserialize(SerializableData _data) {
			LaunchTransform = _data.ReadGameObject() as Transform;
		}

		public IStateCmd Clone() {
			LaunchProjectileCmd cmd = new LaunchProjectileCmd();
			// The clone shares the same Transform reference as the original.
			cmd.LaunchTransform = LaunchTransform;

			return cmd;
		}
	}
}
