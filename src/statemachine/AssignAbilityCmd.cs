/*
 * A state machine command that puts a ship ability into a slot when entered and raises Finished
 * within that same OnEnter call, so the machine moves on without waiting for OnUpdate.
 */
using aldetor.config;
using UnityEngine;

namespace aldetor.statemachine
{
    /// <summary>
    /// Puts Ability into ability slot Slot (null empties it), then finishes at once.
    /// </summary>
    public class AssignAbilityCmd : IStateCmd
    {
        public int Slot;
        public PlayerShipAbilityConfig Ability;

        public event System.Action Finished;

        public StateCmdType Type
        {
            get
            {
                return StateCmdType.AssignAbility;
            }
        }

        public void SetContext(StateMachineContext _ctx) {
            //nothing to do
        }

        public void OnEnter()
        {
            // The assignment is made before Finished fires, so whatever runs next already sees the
            // slot filled.
            AbilityManager.Instance.AssignAbility(Slot, Ability);

            if (Finished != null) {
                Finished();
            }
        }

        public void OnUpdate(float _dt) {
            //nothing to do
        }

        /// <summary>
        /// Killing the command leaves the assignment made in OnEnter in place.
        /// </summary>
        public void OnKill() {
            //nothing to do
        }

        public void OnDrawGizmo(Transform _transform, bool _selected)
        {
        }

        public SerializableData Serialize()
        {
            SerializableData data = new SerializableData(1);
            // The type tag leads the record, but Deserialize does not read it, so the order after
            // the tag (Slot, then Ability) must match there.
            data.PushInt((int)StateCmdType.AssignAbility);
            data.PushInt(Slot);
            data.PushGameObject(Ability);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            Slot = _data.ReadInt();
            // as yields null when the stored object is not a PlayerShipAbilityConfig, and the slot
            // is then emptied on enter.
            Ability = _data.ReadGameObject() as PlayerShipAbilityConfig;
        }

        public IStateCmd Clone()
        {
            // Shallow copy: both commands refer to the same config object.
            return new AssignAbilityCmd() { Slot = this.Slot, Ability = this.Ability };
        }
    }
}
