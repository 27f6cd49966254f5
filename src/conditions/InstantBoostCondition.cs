/*
 * Tests one boolean flag of the instant-boost manager, ChestActive or Activated as chosen by
 * ConditionType, through a boolean comparator, and serializes its settings.
 */
using UnityEngine;

namespace aldetor.conditions {
	public class InstantBoostCondition : IGameCondition {

		public enum InstantBoostConditionType {
			ChestActive,
			Activated
		}

		public InstantBoostConditionType ConditionType;
		public GameConditionBooleanComparator BooleanComp;

		public InstantBoostCondition() {

		}

		public bool Evaluate (statemachine.StateMachineContext _ctx) {

			if ( ConditionType == InstantBoostConditionType.ChestActive ) {
				return BooleanComp.eval( InstantBoostManager.Instance.ChestActive );
			}
			
			else if ( ConditionType == InstantBoostConditionType.Activated ) {
				return BooleanComp.eval( InstantBoostManager.Instance.Activated );
			}
			
			// Unknown condition types fail.
			return false;
		}

		public SerializableData Serialize () {

			SerializableData data = new SerializableData( 1 );
			
			// Written as tag, condition type, comparator; Deserialize reads only the last two, in
			// that order, because the list has already consumed the tag.
			data.PushInt( (int)GameConditionType.InstantBoost );
			data.PushInt( (int)ConditionType );
			data.PushInt( (int)BooleanComp );
			
			return data;
		}
		
		public void Deserialize (SerializableData _data ) {
			
			ConditionType = (InstantBoostConditionType)_data.ReadInt();
			BooleanComp = (GameConditionBooleanComparator)_data.ReadInt();
		}
	}
}
