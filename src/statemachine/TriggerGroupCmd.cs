/*
 * A state command that starts a CommandGroup and finishes immediately. Gold and silver chest
 * groups go to InstantBoostManager along with the boost to grant next. Every other group type is
 * started as a level group by CommandGroupManager.
 */
using UnityEngine;
using aldetor.config;

namespace aldetor.statemachine
{
    public class TriggerGroupCmd : IStateCmd
    {
        public CommandGroup Group;
        public InstantBoostConfig InstantBoost;

        public event System.Action Finished;

        public StateCmdType Type
        {
            get
            {
                return StateCmdType.TriggerGroup;
            }
        }

        public void SetContext(StateMachineContext _ctx) {
            //nothing to do
        }

        public void OnEnter()
        {
            // Group must not be null, since its Type is read first to choose the manager.
            if(Group.Type == CommandGroup.CommandGroupType.GoldChest || Group.Type == CommandGroup.CommandGroupType.SilverChest)
            {
                InstantBoostManager.Instance.TriggerChestGroup(Group);
                // The boost is set after the chest group is triggered; level groups never use
                // InstantBoost.
                InstantBoostManager.Instance.SetNextBoost(InstantBoost);
            }
            else
            {
                CommandGroupManager.Instance.TriggerLevelGroup(Group);
            }
			
            if (Finished != null) {
                Finished();
            }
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
            // Version 2 writes InstantBoost after Group; version 1 data holds only Group.
            SerializableData data = new SerializableData(2);
            data.PushInt((int)StateCmdType.TriggerGroup);
            data.PushGameObject(Group);
            data.PushGameObject(InstantBoost);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            // Version 1 data leaves InstantBoost as it was, which is null on a fresh instance.
            // Versions other than 1 and 2 read nothing.
            if(_data.Version == 1)
            {
                Group = _data.ReadGameObject() as CommandGroup;
            }
            if(_data.Version == 2)
            {
                Group = _data.ReadGameObject() as CommandGroup;
                InstantBoost = _data.ReadGameObject() as InstantBoostConfig;
            }
        }

        public IStateCmd Clone()
        {
            return new TriggerGroupCmd() { Group = this.Group, InstantBoost = this.InstantBoost};
        }
    }
}
