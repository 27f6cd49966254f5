/*
 * Compares a named variable from the state machine context against a numeric threshold.
 */
using UnityEngine;
using aldetor.statemachine;

namespace aldetor.conditions {
	public class ContextVariableCondition : IGameCondition {
		
		public string VariableName;
		public GameConditionNumericComparator Comp;
		public double Value;

		public ContextVariableCondition() {
			
		}
			
		public bool Evaluate (StateMachineContext _ctx) {

			// A null context, or a value that is not a boxed double (including null), yields
			// false, so an int stored under the name never matches.
			if ( _ctx != null ) {

				object rawVar = _ctx.GetVariable( VariableName );

				if ( rawVar is double ) {

					double val = (double)rawVar;

					return Comp.eval( val, Value );
				}
			}
	
			return false;
		}

		public SerializableData Serialize () {
			
			SerializableData data = new SerializableData( 1 );

			// Unlike most conditions, no ConditionType field follows the tag; the variable name
			// comes next.
			data.PushInt( (int)GameConditionType.Variable );
			data.PushString( VariableName );
			data.PushInt( (int)Comp );
			data.PushDouble( Value );
			
			return data;
		}
		
		public void Deserialize (SerializableData _data ) {
			
			VariableName = _data.ReadString();
			Comp = (GameConditionNumericComparator)_data.ReadInt();
			Value = _data.ReadDouble();
		}
	}
}
