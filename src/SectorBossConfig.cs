/*
 * Holds the boss for each sector as an asset and checks it. DoSanityCheck warns when more than one
 * such asset exists in Resources, when an entry has no boss, or when a sector number appears
 * twice, and it returns false if any warning fired.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using aldetor.statemachine;
using aldetor.debug;
using aldetor.items;

namespace aldetor {
	[CreateAssetMenu( menuName="AldeTor/Sector Boss" )]
	public class SectorBossConfig : ScriptableObject, ISanityCheck {

		public enum BossRewardType {
			Credits,
			UnlockAbility,
			Item
		}

		[ System.Serializable ]
		public class BossReward {
			public BossRewardType RewardType;
			public double Amount;
			public config.PlayerShipAbilityConfig Ability;
			public ItemType Item;
		}

		[ System.Serializable ]
		public class SectorBossEntry {
			public int Sector;
			public CommandGroup Boss;
		}
		
		public List<SectorBossEntry> bosses = new List<SectorBossEntry>();
		
		public bool DoSanityCheck() {
			bool ret = true;

			var all_loaded = Resources.LoadAll<SectorBossConfig>( string.Empty );

			if (all_loaded.Length>1) {
				Debug.LogWarning( "Found multiple Sector Boss Config", this );
				ret = false;
			}
			
			var inst = new HashSet<int>();

			// The loop checks every entry without stopping early, so one run logs all problems.
			// inst collects the sector numbers already seen.
			for (var i=0;i<bosses.Count;i++) {
				var x = bosses[i];

				if (!x.Boss) {
					Debug.LogWarning( "Boss Sector Config for Sector "+x.Sector+" is null!", this );
					ret = false;
				}

				if (inst.Contains(x.Sector)) {
					Debug.LogWarning( "Boss Sector contains duplicate Entry for Sector: "+x.Sector, this );
					ret = false;
				}
				else {
					inst.Add( x.Sector );
				}
			}

			return ret;
		}


	}
}
