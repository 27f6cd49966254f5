/*
 * A state command that asks TutorialManager to unblock buttons and finishes at once. It calls
 * UnblockButtons again in OnKill and carries no data beyond its command type id.
 */
using UnityEngine;

namespace aldetor.statemachine
{
    public class UnblockButtonsCmd : IStateCmd
    {
        public event System.Action Finished;

        public StateCmdType Type
        {
            get
            {
                return StateCmdType.UnblockButtons;
            }
        }

        public void SetContext(StateMachineContext _ctx) {
            //nothing to do
        }

        public void OnEnter()
        {
            TutorialManager.Instance.UnblockButtons();

            if (Finished != null) {
                Finished();
            }
        }

        public void OnUpdate(float _dt) {
            //nothing to do
        }

        /// <summary>
        /// Also unblocks when the command is killed, so stopping the state machine here does not
        /// leave buttons blocked.
        /// </summary>
        public void OnKill() {
            TutorialManager.Instance.UnblockButtons();
        }

        public void OnDrawGizmo(Transform _transform, bool _selected)
        {
        }

        public SerializableData Serialize()
        {
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.UnblockButtons);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
        }

        public IStateCmd Clone()
        {
            return new UnblockButtonsCmd();
        }
    }
}
