/*
 * Compares a wallet figure against Value: one of three currency balances, the number of premium
 * purchases (of one item or of all), or the seconds since the last purchase. It writes version-2
 * data and still reads version 1.
 */
using System;
using UnityEngine;
using aldetor.config;

namespace aldetor.conditions {
	
	public class WalletCondition : IGameCondition {

		public WalletConditionType Type;
		public GameConditionNumericComparator Comp;
		public double Value;

		public PremiumShopItemConfig PremiumItem; // optional

		public WalletCondition() {
			
		}
			
		public bool Evaluate (statemachine.StateMachineContext _ctx) {

			// Each type is tested in its own if, so at most one branch sets left; an unhandled
			// type compares 0 with Value.
			double left = 0;

			if ( Type == WalletConditionType.Credits ) {
				left = WalletManager.Instance.Credits;
			}
			
			if ( Type == WalletConditionType.Diamonds ) {
				left = WalletManager.Instance.Diamonds;
			}

			if ( Type == WalletConditionType.DarkMatter ) {
				left = WalletManager.Instance.DarkMatter;
			}

			if ( Type == WalletConditionType.PremiumPurchaseCount ) {
				
				if ( PremiumItem != null ) {
					left = WalletManager.Instance.GetPremiumPurchaseCount( PremiumItem );
				}

				else {
					left = WalletManager.Instance.GetPremiumPurchaseCount();
				}
			}

			// Elapsed seconds from the last purchase time to the current UTC time; a purchase 3600
			// seconds ago fails a check of greater with Value 86400.
			if ( Type == WalletConditionType.SecondsSinceLastPurchase ) {
				
				if ( PremiumItem != null ) {
					left = DateTime.UtcNow.Subtract( WalletManager.Instance.GetLastPurchaseTime( PremiumItem ) ).TotalSeconds;
				}
					
				else {
					left = DateTime.UtcNow.Subtract( WalletManager.Instance.GetLastPurchaseTime() ).TotalSeconds;
				}
			}

			return Comp.eval( left, Value );
		}

		public SerializableData Serialize () {

			SerializableData data = new SerializableData( 2 );
			
			data.PushInt( (int)GameConditionType.Wallet );
			data.PushInt( (int)Type );
			data.PushInt( (int)Comp );
			data.PushDouble( Value );
			data.PushGameObject( PremiumItem );
			
			return data;
		}
		
		public void Deserialize (SerializableData _data ) {

			// Version 1 has no PremiumItem field, so old entries keep it null and count or time
			// all purchases.
			if ( _data.Version == 1 ) {
				Type = (WalletConditionType)_data.ReadInt();
				Comp = (GameConditionNumericComparator)_data.ReadInt();
				Value = _data.ReadDouble();
			}

			if ( _data.Version == 2 ) {
				Type = (WalletConditionType)_data.ReadInt();
				Comp = (GameConditionNumericComparator)_data.ReadInt();
				Value = _data.ReadDouble();
				PremiumItem = _data.ReadGameObject() as PremiumShopItemConfig;
			}
		}
	}
}
