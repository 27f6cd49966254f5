/*
 * Maps a numeric value to a localized strength label using inclusive From-To bands.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace aldetor.config {
		[ System.Serializable ]
		public class StrengthDescription {
			public float From;
			public float To;
			public LocalizableTextProperty Description;
		}

		[ System.Serializable ]
		public class StrengthDescriptionList {
			public List<StrengthDescription> Descriptions = new List<StrengthDescription>();
			
			/// <summary>
			/// Returns the first band that contains _val, so where bands overlap the earlier entry
			/// wins. Returns an empty string when no band matches. With the debug UI on, a value of
			/// 0.456 gives the label followed by " - 46%".
			/// </summary>
			public string GetStrengthForValue(double _val) {
				for ( int i=0; i<Descriptions.Count; i++) {
					var item = Descriptions[i];
					if (item.From<=_val && item.To >= _val) {
						if (ClientInfoManager.Instance.ShowDebugUI) {
							return item.Description.LocalizedText + " - "+(_val*100.0d).ToString( "0" )+"%";
						}
						return item.Description.LocalizedText;
					}

				}

				return string.Empty;
			}
		}
}
