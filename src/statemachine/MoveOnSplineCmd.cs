/*
 * Moves the context object along a spline through Points. Each update it advances a
 * LazySplineIterator by Speed times the frame delta and applies the iterator's position and
 * rotation to the context. Finished is raised from OnUpdate once the iterator reports the end, so
 * this command holds its state across frames instead of finishing on entry. The gizmo draws the
 * same spline, without looping, in the owner's transform space.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace aldetor.statemachine {
    public class MoveOnSplineCmd : IStateCmd {
        StateMachineContext ctx;

		public float Speed;

		public float Tau = .5f;
		public bool Loop;
		public int LoopIdx;

		public List<Vector3> Points = new List<Vector3>();

		LazySplineIterator splineIt;

        public MoveOnSplineCmd() {
        }

		public event Action Finished;

		public StateCmdType Type {
			get {
				return StateCmdType.MoveOnSpline;
			}
		}

		public void SetContext(StateMachineContext _ctx) {
            ctx = _ctx;
		}

		public void OnEnter() {
			// LoopIdx is passed on only when Loop is set; otherwise -1 is used, the same value the
			// gizmo passes.
			int loopIdx = LoopIdx;
			if(!Loop) {
				loopIdx = -1;
			}

			// A new iterator is built on every entry, so reaching this command again after a jump
			// restarts from the first point.
			splineIt = new LazySplineIterator(Points, loopIdx, 1f, Tau);
			ctx.ApplyPosition(splineIt.Position, splineIt.Rotation);

        }

		public void OnUpdate (float _dt) {
			splineIt.Increase(Speed * _dt);
			ctx.ApplyPosition(splineIt.Position, splineIt.Rotation);

			// Once this is raised, the owner moves to the next command and stops calling this
			// one's OnUpdate.
			if (splineIt.EndReached) {
				if(Finished != null) {
					Finished();
				}
			}
		}

		public void OnKill() {
		}

		public void OnDrawGizmo(Transform _transform, bool _selected) {
			LazySplineIterator it = new LazySplineIterator(Points, -1, 1f, Tau);

			// Points are treated as local to the transform: rotated, then offset into world space.
			Vector3 prevPos = _transform.rotation * it.Position + _transform.position;

			while (!it.EndReached) {
				// Each drawn segment uses a fixed step of 1, independent of Speed.
				it.Increase(1f);

				Gizmos.color = new Color(60.0f / 255.0f, 130.0f / 255.0f, 130.0f / 255.0f);
				if (_selected) {
					Gizmos.color = Color.yellow;
				}

				Vector3 pos = _transform.rotation * it.Position + _transform.position;
				Gizmos.DrawLine(prevPos, pos);
			
				prevPos = pos;
			}
		}

		public SerializableData Serialize() {
			SerializableData res = new SerializableData(1);
			res.PushInt((int)StateCmdType.MoveOnSpline);
			res.PushFloat(Speed);
			res.PushFloat(Tau);
			res.PushVectorList(Points);
			res.PushBool(Loop);
			res.PushInt(LoopIdx);

			return res;
		}

		/// <summary>
		/// Reads fields in exactly the order Serialize pushed them.
		/// </summary>
		public void Deserialize(SerializableData _data) {
			Speed = _data.ReadFloat();
			Tau = _data.ReadFloat();
			Points = _data.ReadVectorList();
			Loop = _data.ReadBool();
			LoopIdx = _data.ReadInt();
		}

		public IStateCmd Clone() {
			MoveOnSplineCmd cmd = new MoveOnSplineCmd();
			cmd.Speed = Speed;
			cmd.Tau = Tau;
			// The clone shares the same Points list instance, so editing one list changes both.
			cmd.Points = Points;
			cmd.Loop = Loop;
			cmd.LoopIdx = LoopIdx;

			return cmd;
		}
	}
}
