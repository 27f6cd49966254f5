/*
 * Compares a promotion statistic against Value: either how many times a given promotion, or any
 * promotion when none is set, has been counted, or the seconds elapsed since a promotion's
 * recorded time.
 */
using System;
using UnityEngine;
using aldetor.config;

namespace aldetor.conditions {
	
	public class PromoCondition : IGameCondition {

		public PromoConditionType Type;

		public PromotionConfig Promotion;
		public GameConditionNumericComparator Comp;
		public double Value;

		public PromoCondition() {
			
		}
			
		public bool Evaluate (aldetor.statemachine.StateMachineContext _ctx) {

			// Stays 0 for any type not handled below, so the comparator then compares 0 with
			// Value.
			double left = 0;

			if ( Type == PromoConditionType.PromoCount ) {

				if ( Promotion != null ) {
					left = PromotionManager.Instance.GetPromotionCount( Promotion );
				}

				else {
					left = PromotionManager.Instance.GetPromotionCount();
				}
			}

			if ( Type == PromoConditionType.SecondsSinceLastPromotion ) {
					
				// Elapsed seconds from the recorded time to the current UTC time; a time recorded
				// 90 seconds earlier gives left of about 90.
				left = DateTime.UtcNow.Subtract( PromotionManager.Instance.GetPromotionTime( Promotion ) ).TotalSeconds;

				Debug.Log( "Seconds since: " + left + " " + Promotion.name );
			}

			return Comp.eval( left, Value );
		}

		public SerializableData Serialize () {

			SerializableData data = new SerializableData( 1 );

			data.PushInt( (int)GameConditionType.Promotion );
			data.PushInt( (int)Type );
			data.PushInt( (int)Comp );
			data.PushDouble( Value );
			data.PushGameObject( Promotion );
			
			return data;
		}
		
		/// <summary>
		/// Only version-1 data is read; any other version leaves the fields at their defaults.
		/// </summary>
		public void Deserialize (SerializableData _data ) {

			if ( _data.Version == 1 ) {
				Type = (PromoConditionType)_data.ReadInt();
				Comp = (GameConditionNumericComparator)_data.ReadInt();
				Value = _data.ReadDouble();
				Promotion = _data.ReadGameObject() as PromotionConfig;
			}
		}
	}
}
