/*
 * Compares the level of one ship property, read from the ship manager, against IntValue with a
 * numeric comparator, and serializes its settings as version-1 data.
 */
using System;
using UnityEngine;

namespace aldetor.conditions {

	public class ShipCondition : IGameCondition {

		public enum ShipConditionType {
			PropertyLevel
		}

		public ShipConditionType ConditionType;
		public ShipPropertyType ShipProperty;
		public GameConditionNumericComparator NumericComp;

		public int IntValue;

		public ShipCondition() {

		}

		public bool Evaluate (statemachine.StateMachineContext _ctx) {

			if ( ConditionType == ShipConditionType.PropertyLevel ) {

				int foundLevel = ShipManager.Instance.GetLevel( ShipProperty );
			
				// Both sides are int, so the int overload is used; with greaterOrEqual and
				// IntValue 5, a level of 5 or higher passes.
				return NumericComp.eval( foundLevel, IntValue );
			}

			return false;
		}

		public SerializableData Serialize () {

			SerializableData data = new SerializableData( 1 );
			
			data.PushInt( (int)GameConditionType.Ship );
			data.PushInt ((int)ConditionType);
			data.PushInt( (int)ShipProperty );
			data.PushInt( (int)NumericComp );
			data.PushInt( IntValue );
			
			return data;
		}
		
		public void Deserialize (SerializableData _data ) {

			// Only version 1 is read; data with any other version leaves all fields at their
			// defaults.
			if ( _data.Version == 1 ) {
				ConditionType = (ShipConditionType)_data.ReadInt();
				ShipProperty = (ShipPropertyType)_data.ReadInt();
				NumericComp = (GameConditionNumericComparator)_data.ReadInt();
				IntValue = _data.ReadInt();
			}
		}

	}
}
