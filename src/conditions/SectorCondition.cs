/*
 * Compares sector progress from the game-progress manager against an int: the current sector, the
 * highest sector reached, the enemies still left in the current sector, or the number of
 * ascensions.
 */
using aldetor.balancing;
using UnityEngine;
using System;

namespace aldetor.conditions {

	public class SectorCondition : IGameCondition {

		public SectorConditionType Type;
		public GameConditionNumericComparator Comp;

		public int Value;

		public SectorCondition() {

		}

		public bool Evaluate (statemachine.StateMachineContext _ctx) {

			// The current sector is read up front because the EnemiesLeft branch needs it as well.
			int sector = GameProgressManager.Instance.CurrentSector;

			if ( Type == SectorConditionType.CurrentSector ) {
				return Comp.eval( sector, Value );
			}
			
			else if ( Type == SectorConditionType.HighestSector ) {

				int highest = GameProgressManager.Instance.HighestSector;

				return Comp.eval( highest, Value );
			}

			else if ( Type == SectorConditionType.EnemiesLeft ) {

				int waveCount = SectorBalancing.Instance.GetEnemyCountForSector( sector );

				int killedCount = GameProgressManager.Instance.KilledEnemiesInSector;

				// Clamped at zero so extra kills never give a negative count: 20 sector enemies
				// and 23 kills give 0, while 20 and 12 give 8.
				int left = Mathf.Max( 0, ( waveCount - killedCount ) );

				return Comp.eval( left, Value );
			}

			else if ( Type == SectorConditionType.Ascensions ) {

				int ascensions = GameProgressManager.Instance.Ascensions;

				return Comp.eval( ascensions, Value );
			}

			// Unknown types fail.
			return false;
		}

		public SerializableData Serialize () {

			SerializableData data = new SerializableData( 1 );
			
			data.PushInt( (int)GameConditionType.Sector );
			data.PushInt( (int)Type );
			data.PushInt( (int)Comp );
			data.PushInt( Value );
			
			return data;
		}
		
		public void Deserialize (SerializableData _data ) {
			
			Type = (SectorConditionType)_data.ReadInt();
			Comp = (GameConditionNumericComparator)_data.ReadInt();
			Value = _data.ReadInt();
		}
	}
}
