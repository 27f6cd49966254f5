/*
 * A state command that pushes a TutorialPopup onto the tutorial screen controller or pops a screen
 * off it. A push with Wait finishes when the popup is clicked, after popping it. A push without
 * Wait, and any pop, finish at once. popupVisible records that this command's popup may still be
 * on screen, so OnKill can pop it when the command is stopped.
 */
using UnityEngine;
using aldetor.ui;

namespace aldetor.statemachine
{
    public class TutorialPopupCmd : IStateCmd
    {
        public enum TutorialPopupActionType {
            Push,
            Pop,
        }

        public TutorialPopup Popup;
        public bool Wait;
        public TutorialPopupActionType ActionType;
        /// <summary>
        /// True from the push until this command pops its popup; the Pop action does not change it.
        /// </summary>
        private bool popupVisible;

        public event System.Action Finished;

        public StateCmdType Type
        {
            get
            {
                return StateCmdType.TutorialPopup;
            }
        }

        public void SetContext(StateMachineContext _ctx) {
            //nothing to do
        }

        public void OnEnter()
        {
            if (ActionType == TutorialPopupActionType.Push) {
                TutorialPopup.Config c = new TutorialPopup.Config();
                if (Wait) {
                    // Pops only if OnKill has not already done so, so the popup is popped at most
                    // once between the click and OnKill.
                    c.ClickCallback = () => {
                        if (popupVisible) {
                            ScreenController.TutorialInstance.PopScreen();
                            popupVisible = false;
                        }
                        if (Finished != null) {
                            Finished();
                        }
                    };
                }
                popupVisible = true;
                ScreenController.TutorialInstance.PushScreen(Popup, c);
                // Without Wait the popup stays up after the command finishes, and popupVisible
                // stays true, so OnKill still pops it.
                if (!Wait) {
                    if (Finished != null) {
                        Finished();
                    }
                }
            }
            // Popup is not used for Pop, because PopScreen is called with no argument.
            if (ActionType == TutorialPopupActionType.Pop) {
                ScreenController.TutorialInstance.PopScreen();
                if (Finished != null) {
                    Finished();
                }
            }
        }

        public void OnUpdate(float _dt)
        {
            //nothing to do
        }

        public void OnKill() {
            if (popupVisible) {
                ScreenController.TutorialInstance.PopScreen();
                popupVisible = false;
            }
        }

        public void OnDrawGizmo(Transform _transform, bool _selected)
        {
            
        }

        public SerializableData Serialize()
        {
            // Version 1 layout: command type id, Popup reference, Wait, ActionType as int.
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.TutorialPopup);
            data.PushGameObject(Popup);
            data.PushBool(Wait);
            data.PushInt((int)ActionType);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            Popup = (TutorialPopup)_data.ReadGameObject();
            Wait = _data.ReadBool();
            ActionType = (TutorialPopupActionType)_data.ReadInt();
        }

        public IStateCmd Clone()
        {
            return new TutorialPopupCmd() {Popup = this.Popup, Wait = this.Wait, ActionType = this.ActionType};
        }
    }
}
