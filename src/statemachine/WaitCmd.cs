/*
 * A state command that finishes once the summed update time reaches Duration, or never when
 * Infinite is set.
 */
using UnityEngine;

namespace aldetor.statemachine
{
    public class WaitCmd : IStateCmd
    {
        public float Duration;
        public bool Infinite;

        private float elapsedTime;

        public event System.Action Finished;

        public StateCmdType Type
        {
            get
            {
                return StateCmdType.Wait;
            }
        }

        public void SetContext(StateMachineContext _ctx) {
            //nothing to do
        }

        public void OnEnter()
        {
            // Reset on every entry, so a reused command waits the full Duration again.
            elapsedTime = 0f;
        }

        public void OnUpdate(float _dt) {
            if (!Infinite) {
                elapsedTime += _dt;
                // Example: with Duration 1 and updates of 0.4, the sum goes 0.4, 0.8, 1.2 and the
                // command finishes on the third update. A Duration of 0 or less finishes on the
                // first update, not in OnEnter.
                if (elapsedTime >= Duration) {
                    if (Finished != null) {
                        Finished();
                    }
                }
            }
        }

        public void OnKill() {
            //nothing to do
        }

        public void OnDrawGizmo(Transform _transform, bool _selected)
        {
            
        }

        public SerializableData Serialize()
        {
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.Wait);
            data.PushFloat(Duration);
            data.PushBool(Infinite);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            // Only version 1 is read; other versions keep the current Duration and Infinite.
            if(_data.Version == 1)
            {
                Duration = _data.ReadFloat();
                Infinite = _data.ReadBool();
            }
        }

        public IStateCmd Clone()
        {
            return new WaitCmd() { Duration = this.Duration, Infinite = this.Infinite };
        }
    }
}
