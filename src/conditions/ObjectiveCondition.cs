/*
 * Checks objective progress from the objectives manager: whether one objective type is completed,
 * how many objectives are completed against a count, or whether objectives are active. It writes
 * version-2 data and still reads version-1 data.
 */
using System;
using UnityEngine;
using aldetor.objectives;
using aldetor.config;

namespace aldetor.conditions {
	
	public class ObjectiveCondition : IGameCondition {

		public enum ObjectiveConditionType {
			ObjectiveCompletd,
			ObjectiveCount,
			ObjectivesActivated
		}

		public ObjectiveConditionType ConditionType;
		public ObjectiveConfig.ObjectiveType ObjectiveType;
		public int Value;
		public GameConditionBooleanComparator BooleanComp;
		public GameConditionNumericComparator NumericComp;

		public ObjectiveCondition() {

		}
			
		public bool Evaluate (statemachine.StateMachineContext _ctx) {

			if ( ConditionType == ObjectiveConditionType.ObjectiveCompletd ) {

				return BooleanComp.eval( ObjectivesManager.Instance.IsObjectiveCompleted( ObjectiveType ) );
			}
			
			else if ( ConditionType == ObjectiveConditionType.ObjectiveCount ) {
				
				// Uses NumericComp, while the other two types use BooleanComp; both comparators
				// are stored whatever the type.
				return NumericComp.eval( ObjectivesManager.Instance.CompletedObjectives, Value );
			}

			else if ( ConditionType == ObjectiveConditionType.ObjectivesActivated ) {
				
				return BooleanComp.eval( ObjectivesManager.Instance.IsActive );
			}

			return false;
		}

		public SerializableData Serialize () {
			
			// Version 2 added ConditionType and NumericComp; Deserialize switches on this number
			// to know which fields are present.
			SerializableData data = new SerializableData( 2 );
			
			data.PushInt( (int)GameConditionType.Objective );
			data.PushInt ((int)ConditionType);
			data.PushInt( (int)ObjectiveType );
			data.PushInt( Value );
			data.PushInt((int)BooleanComp);
			data.PushInt((int)NumericComp);
			
			return data;
		}
		
		public void Deserialize (SerializableData _data ) {

			// Version-1 data has no ConditionType, so it stays at its default, ObjectiveCompletd,
			// and old entries act as completion checks.
			if ( _data.Version == 1 ) {

				ObjectiveType = (ObjectiveConfig.ObjectiveType)_data.ReadInt();
				Value = _data.ReadInt();
				BooleanComp = (GameConditionBooleanComparator)_data.ReadInt();
			}

			// Any version other than 1 or 2 reads nothing and leaves every field at its default.
			if ( _data.Version == 2 ) {
				ConditionType = (ObjectiveConditionType)_data.ReadInt();
				ObjectiveType = (ObjectiveConfig.ObjectiveType)_data.ReadInt();
				Value = _data.ReadInt();
				BooleanComp = (GameConditionBooleanComparator)_data.ReadInt();
				NumericComp = (GameConditionNumericComparator)_data.ReadInt();
			}
		}
	}
}
