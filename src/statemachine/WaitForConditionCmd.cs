/*
 * A state command that finishes as soon as its GameConditionList evaluates true against the state
 * machine context. It checks once on entry and then on every update.
 */
using UnityEngine;
using aldetor.conditions;

namespace aldetor.statemachine
{
    public class WaitForConditionCmd : IStateCmd
    {
        /// <summary>
        /// Created empty so Deserialize can fill it in place.
        /// </summary>
        public GameConditionList Conditions = new GameConditionList();

        private StateMachineContext ctx;

        public event System.Action Finished;

        public StateCmdType Type
        {
            get
            {
                return StateCmdType.WaitForCondition;
            }
        }

        public void SetContext(StateMachineContext _ctx) {
            ctx = _ctx;
        }

        public void OnEnter()
        {
            // Also checked on entry, so conditions that are already met finish without waiting for
            // an update.
            if (Conditions.Evaluate(ctx)) {
                if (Finished != null) {
                    Finished();
                }
            }
        }

        public void OnUpdate(float _dt) {
            if (Conditions.Evaluate(ctx)) {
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
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.WaitForCondition);
            // The list writes its own data after the command type id, and Deserialize reads it
            // back through the list the same way.
            Conditions.SerializeTo(data);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            Conditions.DeserializeFrom(_data);
        }

        public IStateCmd Clone()
        {
            return new WaitForConditionCmd() { Conditions = this.Conditions };
        }
    }
}
