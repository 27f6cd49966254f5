/*
 * A state command that, for AddDiamonds, adds Amount diamonds through WalletManager and finishes
 * at once.
 */
using UnityEngine;

namespace aldetor.statemachine
{
    public class WalletCmd : IStateCmd
    {
        public enum WalletActionType {
            AddDiamonds,
        }

        public WalletActionType Action;
        /// <summary>
        /// Kept, serialized and passed to AddDiamonds as a double.
        /// </summary>
        public double Amount;

        private StateMachineContext ctx;

        public event System.Action Finished;

        public StateCmdType Type
        {
            get
            {
                return StateCmdType.Wallet;
            }
        }

        public void SetContext(StateMachineContext _ctx) {
            ctx = _ctx;
        }

        public void OnEnter()
        {
            if (Action == WalletActionType.AddDiamonds) {
                WalletManager.Instance.AddDiamonds(Amount, true);
            }
            // Also finishes for action values other than AddDiamonds, which change nothing.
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
            // Version 1 layout: command type id, Action as int, Amount as double.
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.Wallet);
            data.PushInt((int)Action);
            data.PushDouble(Amount);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            Action = (WalletActionType)_data.ReadInt();
            Amount = _data.ReadDouble();
        }

        public IStateCmd Clone()
        {
            return new WalletCmd() { Action = this.Action, Amount = this.Amount };
        }
    }
}
