/*
 * Describes one ship part asset and checks it. The part needs a prefab and an icon, and among all
 * loaded parts of the same Type exactly one must be marked default. GetUUID exposes Id for the
 * HasUUID interface.
 */
using System;
using UnityEngine;

using aldetor.debug;

namespace aldetor.config {
	[CreateAssetMenu( menuName="AldeTor/Ship Part" )]
	public class ShipPartConfig : ScriptableObject, ISanityCheck, HasUUID {
		[UUID]
		public string Id;
		public ShipPartType Type;
		public ShipPartRarity Rarity;
		public bool IsDefault;
		public int Order;
		public int NeededUnlocked;
		public Sprite Icon;
		public Prefetchable Prefab;
		public Material DefaultMaterial;
		public ShipPartColorMapping ColorMapping;
		public LocalizableTextProperty Name;
		public ShipPartModifierList Modifier = new ShipPartModifierList();

		public bool DoSanityCheck() {
			bool ret = true;

			if (Prefab==null) {
				Debug.LogWarning( "Ship Part has no Object.", this );
				ret = false;
			}

			if (Icon==null) {
				Debug.LogWarning( "Ship Part has no Icon.", this );
				ret = false;
			}

			var all_loaded = Resources.LoadAll<ShipPartConfig>( string.Empty );

			int default_count=0;
			for ( int i=0; i<all_loaded.Length; i++) {
				// Only parts that share this part's Type are counted, so each part type needs its
				// own default. This asset counts itself if it is marked default.
				if (all_loaded[i].Type==Type && all_loaded[i].IsDefault) {
					default_count++;
				}
			}

			if (default_count!=1) {
				Debug.LogWarning( "Ship Part Type "+Type+" has Default-Count of: "+default_count+". It should have only one default!", this );
				ret = false;
			}

			return ret;
		}

		public string GetUUID() {
			return Id;
		}
	}
}
