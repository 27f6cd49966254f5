/*
 * A state command that polls TutorialManager for the named signal and finishes once CheckSignal
 * returns true, either on entry or on a later update.
 */
using UnityEngine;

namespace aldetor.statemachine
{
    public class WaitForSignalCmd : IStateCmd
    {
        public string Signal;

        private StateMachineContext ctx;

        public event System.Action Finished;

        public StateCmdType Type
        {
            get
            {
                return StateCmdType.WaitForSignal;
            }
        }

        public void SetContext(StateMachineContext _ctx) {
            ctx = _ctx;
        }

        public void OnEnter()
        {
            // Polled on entry, so a signal that is already present finishes without waiting for an
            // update.
            if (TutorialManager.Instance.CheckSignal(Signal)) {
                if (Finished != null) {
                    Finished();
                }
            }
        }

        public void OnUpdate(float _dt) {
            if (TutorialManager.Instance.CheckSignal(Signal)) {
                if (Finished != null) {
                    Finished();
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
            // Version 1 layout: command type id, Signal.
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.WaitForSignal);
            data.PushString(Signal);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            Signal = _data.ReadString();
        }

        public IStateCmd Clone()
        {
            return new WaitForSignalCmd() { Signal = this.Signal };
        }
    }
}
