/*
 * A state command that finishes once the context reports the sub command group GroupId as no
 * longer active. It checks on entry and on each update.
 */
using UnityEngine;

namespace aldetor.statemachine
{
    public class WaitForSubCommandGroupCmd : IStateCmd
    {
        public string GroupId;

        private StateMachineContext ctx;

        public event System.Action Finished;

        public StateCmdType Type
        {
            get
            {
                return StateCmdType.WaitForSubCommandGroup;
            }
        }

        public void SetContext(StateMachineContext _ctx) {
            ctx = _ctx;
        }

        public void OnEnter()
        {
            // With a context but no check delegate, IsSubGroupActive returns false and the command
            // finishes here on entry.
            if (ctx != null && !ctx.IsSubGroupActive(GroupId)) {
                if (Finished != null) {
                    Finished();
                }
            }
        }

        public void OnUpdate(float _dt) {
            if (ctx != null && !ctx.IsSubGroupActive(GroupId)) {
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
            // Version 1 layout: command type id, GroupId.
            data.PushInt((int)StateCmdType.WaitForSubCommandGroup);
            data.PushString(GroupId);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            GroupId =_data.ReadString();
        }

        public IStateCmd Clone()
        {
            return new WaitForSubCommandGroupCmd() { GroupId = this.GroupId };
        }
    }
}
