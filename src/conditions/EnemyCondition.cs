/*
 * Compares the health fraction of the Destructible found on or under the context game object
 * against Value, and serializes its settings for GameConditionList.
 */
using UnityEngine;

namespace aldetor.conditions {
	public class EnemyCondition : IGameCondition {

		public enum EnemyConditionType {
			Health
		}

		public EnemyConditionType ConditionType;
		public GameConditionNumericComparator Comp;
		public double Value;

		public EnemyCondition() {

		}

		public bool Evaluate (statemachine.StateMachineContext _ctx) {

			if ( _ctx != null ) {

				GameObject contextObject = _ctx.ContextGameObject;

				if ( contextObject != null ) {

					if ( ConditionType == EnemyConditionType.Health ) {

						Destructible destructibleComp = contextObject.GetComponentInChildren<Destructible>();

						if ( destructibleComp != null ) {
						
							// HealthPercentage runs from 0 (fully damaged) to 1 (fully healthy),
							// so Value is a fraction: with Comp less and Value 0.25 the condition
							// holds once more than three quarters of the health is gone.
							return Comp.eval( (double)destructibleComp.HealthPercentage, Value );
						}
					}


				}
			}

			// A missing context, context object or Destructible gives false.
			return false;
		}

		public SerializableData Serialize () {

			SerializableData data = new SerializableData( 1 );
			
			data.PushInt( (int)GameConditionType.Enemy );
			data.PushInt ((int)ConditionType);
			data.PushInt( (int)Comp );
			data.PushDouble( Value );
			
			return data;
		}
		
		public void Deserialize (SerializableData _data ) {

			ConditionType = (EnemyConditionType)_data.ReadInt();
			Comp = (GameConditionNumericComparator)_data.ReadInt();
			Value = _data.ReadDouble();
		}
	}
}
