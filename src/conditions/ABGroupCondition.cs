/*
 * A condition that compares the game context's AB group string against StringValue with an equals
 * or not-equals comparator, and writes or reads its settings as version-1 serializable data.
 */
using UnityEngine;

namespace aldetor.conditions {
	public class ABGroupCondition : IGameCondition {

		public enum ABGroupConditionType {
			ABGroupName
		}

		public ABGroupConditionType ConditionType;
		public GameConditionStringComparator StringComp;

		public string StringValue;

		public ABGroupCondition() {

		}
			
		public bool Evaluate (statemachine.StateMachineContext _ctx) {

			return StringComp.eval( GameContext.Instance.ABGroup, StringValue );
		}

		public SerializableData Serialize () {

			SerializableData data = new SerializableData( 1 );

			// The type tag goes first because GameConditionList reads it to pick the class before
			// calling Deserialize, which then starts reading at ConditionType.
			data.PushInt( (int)GameConditionType.ABGroup );
			data.PushInt( (int)ConditionType );
			data.PushInt( (int)StringComp );
			data.PushString( StringValue );

			return data;
		}

		public void Deserialize (SerializableData _data ) {

			ConditionType = (ABGroupConditionType)_data.ReadInt();
			StringComp = (GameConditionStringComparator)_data.ReadInt();
			StringValue = _data.ReadString();
		}
	}
}
