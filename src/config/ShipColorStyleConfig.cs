/*
 * Describes one ship color style asset. Its sanity check inspects every such asset in Resources:
 * each must have an image, no two may share a Style, and exactly one may be marked default.
 */
using System.Collections.Generic;

using UnityEngine;

using aldetor.debug;

namespace aldetor.config {
	[CreateAssetMenu( menuName="AldeTor/Ship Color Style" )]
	public class ShipColorStyleConfig : ScriptableObject, ISanityCheck {
		public ShipColorStyle Style;
		public bool IsDefault;
		public Sprite Image;
		public LocalizableTextProperty Name;
		
		public bool DoSanityCheck() {
			bool ret = true;

			var all_loaded = Resources.LoadAll<ShipColorStyleConfig>( string.Empty );

			var dict = new Dictionary<ShipColorStyle,ShipColorStyleConfig>();

			int default_count = 0;
			// Problems are logged for each asset, but the loop continues, so one run reports every
			// duplicate and missing image.
			for (var i=0;i<all_loaded.Length;i++) {
				if (all_loaded[i].IsDefault) {
					default_count++;
				}

				if (all_loaded[i].Image==null) {
					Debug.LogWarning( "Ship Color Style has no Icon.", this );
					ret = false;
				}


				if(!dict.ContainsKey( all_loaded[i].Style )) {
					dict.Add( all_loaded[i].Style, all_loaded[i] );
				}
				else {
					Debug.LogWarning( "Found Duplicate Ship Color Style: "+all_loaded[i].Style );
					Debug.LogWarning( "First Instance: "+all_loaded[i].name, all_loaded[i] );
					var other = dict[all_loaded[i].Style];
					Debug.LogWarning( "Second Instance: "+other.name, other );
					ret = false;
				}
			}

			// Zero defaults fails the check, just as two or more do.
			if (default_count!=1) {
				Debug.LogWarning( "Ship Color Style has Default-Count of: "+default_count+". It should have only one default!", this );
				ret = false;
			}

			return ret;
		}
		
	}
}
