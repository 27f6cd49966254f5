using System.Collections.Generic;
using UnityEngine;

namespace aldetor.statemachine
{
    /// <summary>
    /// Blocks every tutorial button except AllowedButtons on enter. On kill the buttons are
    /// unblocked, so an aborted sequence does not leave them blocked.
    /// </summary>
    public class BlockButtonsCmd : IStateCmd
    {
        public List<string> AllowedButtons = new List<string>();

        public event System.Action Finished;

        public StateCmdType Type
        {
            get
            {
                return StateCmdType.BlockButtons;
            }
        }

        public void SetContext(StateMachineContext _ctx) {
            //nothing to do
        }

        public void OnEnter()
        {
            TutorialManager.Instance.BlockButtons(AllowedButtons);

            if (Finished != null) {
                Finished();
            }
        }

        public void OnUpdate(float _dt) {
            //nothing to do
        }

        public void OnKill() {
            TutorialManager.Instance.UnblockButtons();
        }

        public void OnDrawGizmo(Transform _transform, bool _selected)
        {
        }

        /// <summary>
        /// The count of allowed ids comes before the ids.
        /// </summary>
        public SerializableData Serialize()
        {
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.BlockButtons);
            data.PushInt(AllowedButtons.Count);
            for (int i = 0; i < AllowedButtons.Count; i++) {
                data.PushString(AllowedButtons[i]);
            }
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            int count = _data.ReadInt();
            AllowedButtons = new List<string>();
            for (int i = 0; i < count; i++) {
                AllowedButtons.Add(_data.ReadString());
            }
        }

        public IStateCmd Clone()
        {
            return new BlockButtonsCmd() { AllowedButtons = new List<string>(this.AllowedButtons) };
        }
    }
}
