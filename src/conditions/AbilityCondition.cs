/*
 * Checks whether the ability assigned to a given slot matches a configured ability by comparing
 * their ids, and writes or reads its settings as serializable data for GameConditionList.
 */
using UnityEngine;
using aldetor.config;

namespace aldetor.conditions {
	public class AbilityCondition : IGameCondition {

		public enum AbilityConditionType {
			AssignedAbility
		}
		
		public AbilityConditionType ConditionType;
		public int Slot;
		public GameConditionBooleanComparator BooleanComp;

		public PlayerShipAbilityConfig Ability;
		
		public AbilityCondition() {
			
		}
			
		public bool Evaluate (statemachine.StateMachineContext _ctx) {

			PlayerShipAbilityConfig foundAbility = AbilityManager.Instance.GetAbilityInSlot( Slot );
			// An empty slot and a missing Ability both become an empty id, so when neither is set
			// the ids match and isTrue passes.
			string foundId = string.Empty;

			if ( foundAbility != null ) {
				foundId = foundAbility.Id;
			}

			string compId = string.Empty;

			if ( Ability != null ) {
				compId = Ability.Id;
			}

			return BooleanComp.eval( foundId == compId );
		}

		public SerializableData Serialize () {
			
			SerializableData data = new SerializableData( 1 );

			// The order after the type tag must match Deserialize: condition type, slot,
			// comparator, then the ability object reference.
			data.PushInt( (int)GameConditionType.Ability );
			data.PushInt( (int)ConditionType );
			data.PushInt( Slot );
			data.PushInt((int)BooleanComp );
			data.PushGameObject( Ability );
			
			return data;
		}
		
		public void Deserialize (SerializableData _data ) {
			
			ConditionType = (AbilityConditionType)_data.ReadInt();
			Slot = _data.ReadInt();
			BooleanComp = (GameConditionBooleanComparator)_data.ReadInt();
			Ability = _data.ReadGameObject() as PlayerShipAbilityConfig;
		}
	}
}
