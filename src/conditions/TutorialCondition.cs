/*
 * Checks whether a tutorial key exists in the tutorial manager, with isTrue or isFalse choosing
 * the expected answer.
 */
using System;
using UnityEngine;

namespace aldetor.conditions {

	public class TutorialCondition : IGameCondition {

		public TutorialConditionType Type;
		public GameConditionBooleanComparator BoolComp;

		public string Key;

		public TutorialCondition() {

		}

		public bool Evaluate (statemachine.StateMachineContext _ctx) {

			if ( Type == TutorialConditionType.KeyExists ) {

				return BoolComp.eval( TutorialManager.Instance.ExistsTutorialKey( Key ) );
			}

			return false;
		}

		public SerializableData Serialize () {
			
			SerializableData data = new SerializableData( 1 );

			data.PushInt( (int)GameConditionType.Tutorial );
			data.PushInt( (int)Type );
			// The key is written before the comparator, unlike in the other conditions, and
			// Deserialize must read them in the same order.
			data.PushString( Key );
			data.PushInt( (int)BoolComp );
			
			return data;
		}
		
		public void Deserialize (SerializableData _data ) {
			
			Type = (TutorialConditionType)_data.ReadInt();
			Key = _data.ReadString();
			BoolComp = (GameConditionBooleanComparator)_data.ReadInt();
		}
	}
}
