/*
 * A state command that, for the Tutorial event type, sends a "Tutorial" analytics event through
 * FacebookManager with EventData under the "context" key. It then finishes within the same OnEnter
 * call.
 */
using UnityEngine;

namespace aldetor.statemachine
{
    public class TrackEventCmd : IStateCmd
    {
        public enum TrackEventType {
            Tutorial,
        }

        public TrackEventType EventType;
        public string EventData;

        public event System.Action Finished;

        public StateCmdType Type
        {
            get
            {
                return StateCmdType.TrackEvent;
            }
        }

        public void SetContext(StateMachineContext _ctx) {
            //nothing to do
        }

        public void OnEnter()
        {
            // Any other EventType value sends nothing but still finishes.
            if (EventType == TrackEventType.Tutorial) {
                System.Collections.Generic.Dictionary<string, object> dict = new System.Collections.Generic.Dictionary<string, object>();
                dict.Add("context", EventData);
                FacebookManager.Instance.TrackEvent("Tutorial", dict);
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
            // Version 1 layout: command type id, EventType as int, EventData.
            SerializableData data = new SerializableData(1);
            data.PushInt((int)StateCmdType.TrackEvent);
            data.PushInt((int)EventType);
            data.PushString(EventData);
            return data;
        }

        public void Deserialize(SerializableData _data)
        {
            // Starts at EventType; the command type id that Serialize writes first is not read
            // here.
            EventType = (TrackEventType)_data.ReadInt();
            EventData = _data.ReadString();
        }

        public IStateCmd Clone()
        {
            return new TrackEventCmd() {
                EventType = this.EventType,
                EventData = this.EventData,
            };
        }
    }
}
