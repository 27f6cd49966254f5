/*
 * Describes how a ship part modifier type is shown. Its sanity check works across every such asset
 * in Resources: it warns when one type has two descriptions and when any ShipPartModifierType
 * value has none, and it returns false if either happens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using aldetor.debug;
namespace aldetor.config {
	[CreateAssetMenu( menuName="AldeTor/Ship Part Modifier Description" )]
	public class ShipPartModifierDescriptionConfig : ScriptableObject, ISanityCheck {

		public ShipPartModifierType Type;
		public bool IsPercent;
		public LocalizableTextProperty Description;

		public bool DoSanityCheck() {
			bool ret = true;
			// Values are typed as ScriptableObject so the earlier asset can be logged by name as
			// the context object.
			var dict = new Dictionary<ShipPartModifierType, ScriptableObject>();

			var all_descriptions = Resources.LoadAll<ShipPartModifierDescriptionConfig>( string.Empty );
			foreach (var desc in all_descriptions) {
				if(!dict.ContainsKey( desc.Type )) {
					dict.Add( desc.Type, desc );
				}
				else {
					Debug.LogWarning( "Found Duplicate ShipPartDescription for Type: "+desc.Type );
					Debug.LogWarning( "First Instance: "+desc.name, desc );
					var other = dict[desc.Type];
					Debug.LogWarning( "Second Instance: "+other.name, other );
					ret = false;
				}
			}

			var all_types = Enum.GetValues( typeof( ShipPartModifierType ) );

			foreach (ShipPartModifierType type in all_types) {
				if (!dict.ContainsKey(type)) {
					Debug.LogWarning( "Missing Description for Ship Part Modifier Type: "+type );
					ret = false;
				}
			}

			return ret;
		}
	}
}
