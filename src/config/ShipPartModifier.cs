/*
 * Defines stat modifiers for each tier of a ship part and the fragment counts that unlock them.
 * Each tier's NeededFragments adds to a running total, so a tier is unlocked once the player's
 * fragments reach the sum for that tier and all earlier ones. GetBoostValue then adds up the
 * matching Amount of every unlocked tier.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace aldetor.config {
	[
	System.Serializable
	]
	public class ShipPartModifier {
		public ShipPartModifierType Type;
		public double Amount;
		public int NeededFragments;

		/// <summary>
		/// Maps each query to the modifier types that count toward it. The generic Damage type
		/// feeds every damage query, and BombDamage reads the same types as AbilityDamage.
		/// </summary>
		private static readonly Dictionary <BoostQueryType,HashSet<ShipPartModifierType>> lookup = new Dictionary<BoostQueryType,HashSet<ShipPartModifierType>> {
			{BoostQueryType.CreditsDropLevel,               				new HashSet<ShipPartModifierType>() {ShipPartModifierType.Gold}},
			{BoostQueryType.MachineGunDamage,        				new HashSet<ShipPartModifierType>() {ShipPartModifierType.MachineGunDmg,ShipPartModifierType.Damage}},
			{BoostQueryType.MissileDamage,         				new HashSet<ShipPartModifierType>() {ShipPartModifierType.MissileDmg,ShipPartModifierType.Damage}},
			
			{BoostQueryType.Hull,              				new HashSet<ShipPartModifierType>() {ShipPartModifierType.Hull}},
			{BoostQueryType.AbilityDamage,           				new HashSet<ShipPartModifierType>() {ShipPartModifierType.AbilityDmg,ShipPartModifierType.Damage}},
			{BoostQueryType.LaserDamage,             				new HashSet<ShipPartModifierType>() {ShipPartModifierType.LaserDmg,ShipPartModifierType.Damage}},
			{BoostQueryType.Shield,             				new HashSet<ShipPartModifierType>() {ShipPartModifierType.Shield}},
			{BoostQueryType.BombDamage,      				new HashSet<ShipPartModifierType>() {ShipPartModifierType.AbilityDmg,ShipPartModifierType.Damage} },
			{BoostQueryType.AutoTapMissileCount, 			 	new HashSet<ShipPartModifierType>() {ShipPartModifierType.AutoTapMissiles} },
			
			{BoostQueryType.MissileMultiplicator,                    		new HashSet<ShipPartModifierType>() {ShipPartModifierType.MissileCount} },
			{BoostQueryType.CritFactor,										new HashSet<ShipPartModifierType>() {ShipPartModifierType.CritDmg} },
			{BoostQueryType.CritChance,									new HashSet<ShipPartModifierType>() {ShipPartModifierType.CritChance} },

		};

		/// <summary>
		/// A query missing from lookup yields 0, and so does a modifier whose type is not listed
		/// for that query.
		/// </summary>
		public double GetBoostValue( BoostQueryType _query ) {
			if (lookup.ContainsKey(_query)) {
				if (lookup[_query].Contains( Type )) {
					return Amount;
				}
			}
			return 0;
		}
	}
	
	[
	Serializable
	]
	public class ShipPartModifierList {
		public int DataVersion;
		public ShipPartModifier[] Modifiers = new ShipPartModifier[5];
		/// <summary>
		/// Grows the array to TierCount and replaces null slots with empty modifiers (zero
		/// fragments, zero amount). This lets the tier loops below index Modifiers[0] through
		/// Modifiers[4].
		/// </summary>
		private void ensureModifiers() {
			if (Modifiers.Length<TierCount) {
				var temp = Modifiers;
				Modifiers = new ShipPartModifier[TierCount];
				for (var i=0; i<TierCount; i++) {
					if(i<temp.Length && temp[i]!=null) {
						Modifiers[i] = temp[i];
					}
					else {
						Modifiers[i]=new ShipPartModifier();
					}
				}
			}
			for (var i=0; i<Modifiers.Length; i++) {
				if (Modifiers[i]==null) {
					Modifiers[i]=new ShipPartModifier();
				}
			}
		}
		public int TierCount {
			get { return 5;}
		}

		public ShipPartModifier GetModifier( int _tier ) {
			if (_tier>=TierCount) {
				return null;
			}
			ensureModifiers();
			return Modifiers[_tier];
		}

		/// <summary>
		/// Example: NeededFragments of 10, 20, 30, 40 and 50 make tier 1 need 30 fragments in all.
		/// So 35 fragments unlock tiers 0 and 1 but not tier 2.
		/// </summary>
		public bool IsTierUnlocked( int _fragments , int _tier) {
			ensureModifiers();
			int missing_fragments=0;
			for (int i=0; i<=_tier; i++) {
				missing_fragments+=Modifiers[i].NeededFragments;
			}
			return missing_fragments<=_fragments;
		}

		/// <summary>
		/// Returns true only when _fragments lands exactly on a running total. With the example
		/// totals of 10, 30 and 60, a count of 30 gives true and 35 gives false.
		/// </summary>
		public bool HasJustUnlockedTier( int _fragments ) {
			ensureModifiers();
			int missing_fragments=0;
			for (int i=0; i<TierCount; i++) {
				missing_fragments+=Modifiers[i].NeededFragments;
				if (missing_fragments==_fragments) {
					return true;
				}
				if (_fragments<missing_fragments) {
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the index of the first locked tier, which equals the number of unlocked tiers.
		/// For example, 35 fragments give 2, and reaching the full sum gives TierCount.
		/// </summary>
		public int GetTier( int _fragments ) {
			ensureModifiers();
			int missing_fragments=0;
			for (int i=0; i<TierCount; i++) {
				missing_fragments+=Modifiers[i].NeededFragments;
				if (_fragments<missing_fragments) {
					return i;
				}
			}
			return TierCount;
		}

		public int MaxFragments {
			get {
				int missing_fragments=0;
				for (int i=0; i<TierCount; i++) {
					missing_fragments+=Modifiers[i].NeededFragments;
				}
				return missing_fragments;
			}
		}

		public int GetFragmentsForTier( int _tier ) {
			int missing_fragments=0;
			for (int i=0; i<=_tier; i++) {
				missing_fragments+=Modifiers[i].NeededFragments;
			}
			return missing_fragments;
		}

		/// <summary>
		/// Example: with tiers 0 and 1 unlocked, holding Damage 5 and MachineGunDmg 3, the
		/// MachineGunDamage query returns 8.
		/// </summary>
		public double GetBoostValue( BoostQueryType _query, int _fragments ) {
			ensureModifiers();
			double ret=0;
			for (var i=0;i<Modifiers.Length;i++) {
				if (IsTierUnlocked(_fragments, i)) {
					ret += Modifiers[i].GetBoostValue( _query );
				}
			}
			return ret;
		}
	}
}
