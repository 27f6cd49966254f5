using UnityEngine;

namespace aldetor.statemachine
{
    /// <summary>
    /// Makes the tutorial aware UI with the id UIName visible and usable, then finishes at once;
    /// also done on kill, so an aborted sequence does not leave it hidden.
    /// </summary>
    public class ActivateUICmd : IStateCmd
    {
        public string UIName;

        public event System.Action Finished;

        public StateCmdType Type
        {
            get
            {
                return StateCmdType.ActivateUI;
            }
        }

        public void SetContext(StateMachineContext _ctx) {
            //nothing to do
        }

        public void OnEnter()
        {
            TutorialManager.Instance.ActivateUI(UIName);

            if (Finished != null) {
                Finished();
            }
        }

        public void OnUpdate(float _dt) {
            //nothing to do
        }

        public void OnKill() {
            TutorialManager.Instance.ActivateUI(UIName);
        }

        public void OnDrawGizmo(Transform _transform, bool _selected)
        {
        }

        public SerializableData Serialize()
        {
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.ActivateUI);
            data.PushString(UIName);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            UIName = _data.ReadString();
        }

        public IStateCmd Clone()
        {
            return new ActivateUICmd() { UIName = this.UIName };
        }
    }
}
