/*
 * A state command that registers with TutorialManager for the button named by ButtonId and
 * finishes when the manager calls back. It has no timeout of its own.
 */
using UnityEngine;

namespace aldetor.statemachine
{
    public class WaitForButtonCmd : IStateCmd
    {
        public string ButtonId;

        public event System.Action Finished;

        public StateCmdType Type
        {
            get
            {
                return StateCmdType.WaitForButton;
            }
        }

        public void SetContext(StateMachineContext _ctx) {
            //nothing to do
        }

        public void OnEnter()
        {
            // Finished is raised from the manager's callback, so completion happens whenever the
            // manager calls it, not during OnUpdate.
            TutorialManager.Instance.WaitForTutorialButton(ButtonId, () => {
                if (Finished != null) {
                    Finished();
                }
            });
        }

        public void OnUpdate(float _dt) {
            //nothing to do
        }

        public void OnKill() {
            //nothing to do
        }

        public void OnDrawGizmo(Transform _transform, bool _selected)
        {
            
        }

        public SerializableData Serialize()
        {
            // Version 1 layout: command type id, ButtonId.
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.WaitForButton);
            data.PushString(ButtonId);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            ButtonId = _data.ReadString();
        }

        public IStateCmd Clone()
        {
            return new WaitForButtonCmd() { ButtonId = this.ButtonId };
        }
    }
}
