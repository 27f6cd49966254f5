/*
 * A state command that moves the context object to Position and Rotation in the context's
 * reference frame. A Duration of zero or less snaps the object there and finishes in OnEnter.
 * Otherwise OnEnter builds two Vector3Easing curves from the object's current local position and
 * rotation. OnUpdate then advances both curves, applies them, and finishes when the position curve
 * ends.
 */
using UnityEngine;
using aldetor.util;

namespace aldetor.statemachine
{
    public class TweenToCmd : IStateCmd
    {
        /// <summary>
        /// Target position, local to the context transform when one is set.
        /// </summary>
        public Vector3 Position;
        /// <summary>
        /// Target rotation as Euler angles in degrees, eased as a Vector3 rather than as a
        /// quaternion.
        /// </summary>
        public Vector3 Rotation;
        public SplineEasing Easing;
        public float Duration;

        private StateMachineContext context;
        private Vector3Easing positionEasing;
        private Vector3Easing rotationEasing;

        public event System.Action Finished;

        public StateCmdType Type
        {
            get
            {
                return StateCmdType.TweenTo;
            }
        }

        public void SetContext(StateMachineContext _ctx) {
            context = _ctx;
        }

        public void OnEnter()
        {
            // SetContext must have been called first, because context is used without a null
            // check.
            if (Duration <= 0f) {
                context.ApplyPosition(Position, Quaternion.Euler(Rotation));
                if (Finished != null) {
                    Finished();
                }
            } else {
                Vector3 startPos = context.GetPosition();
                Quaternion rot = context.GetRotation();
                // The start rotation comes from eulerAngles, which Unity reports in the 0 to 360
                // range.
                Vector3 startRot = rot.eulerAngles;
                positionEasing = new Vector3Easing(startPos, Position, Duration, Easing);
                rotationEasing = new Vector3Easing(startRot, Rotation, Duration, Easing);
            }
        }

        public void OnUpdate(float _dt)
        {
            // Both curves are null before OnEnter, after a snap and after the end, so OnUpdate
            // does nothing at those times.
            if (positionEasing != null && rotationEasing != null) {
                positionEasing.Increase(_dt);
                rotationEasing.Increase(_dt);
                context.ApplyPosition(positionEasing.Current, Quaternion.Euler(rotationEasing.Current));

                // Only the position curve is checked; both curves were built with the same
                // Duration and Easing.
                if (positionEasing.EndReached) {
                    positionEasing = null;
                    rotationEasing = null;
                    if (Finished != null) {
                        Finished();
                    }
                }
            }
        }

        public void OnKill() {
        }

        public void OnDrawGizmo(Transform _transform, bool _selected)
        {
            
        }

        public SerializableData Serialize()
        {
            // Version 1 layout: command type id, Position, Rotation, Easing as int, Duration.
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.TweenTo);
            data.PushVector(Position);
            data.PushVector(Rotation);
            data.PushInt((int)Easing);
            data.PushFloat(Duration);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            Position = _data.ReadVector();
            Rotation = _data.ReadVector();
            Easing =(SplineEasing)_data.ReadInt();
            Duration = _data.ReadFloat();
        }

        public IStateCmd Clone()
        {
            return new TweenToCmd() {
                Position = this.Position,
                Rotation = this.Rotation,
                Easing = this.Easing,
                Duration = this.Duration
            };
        }
    }
}
