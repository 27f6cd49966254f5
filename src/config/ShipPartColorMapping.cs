/*
 * Stores one material per ShipColorStyle in an array indexed by the enum's integer value, growing
 * the array when needed.
 */
using System;

using UnityEngine;
namespace aldetor.config {
	[ System.Serializable ]
	public class ShipPartColorMapping {
		public Material[] Materials;
		public int DataVersion;
		public void AddMaterial( ShipColorStyle _style, Material _material ) {
			var idx = (int)_style;
			if (Materials==null) {
				Materials = new Material[ idx+1 ];
			}
			// Example: with a length of 2 and a style value of 4, the new length is 5. Slots 0 and
			// 1 are copied, and slots 2 and 3 are left null.
			if(Materials.Length<=idx) {
				var temp = new Material[ idx+1 ];
				for (int i=0; i<=idx; i++) {
					if (i<Materials.Length) {
						temp[i]=Materials[i];
					}
					else {
						temp[i]=null;
					}
				}
				Materials = temp;
			}
			Materials[idx] = _material;
		}

		public Material GetMaterial( ShipColorStyle _style ) {
			var idx = (int)_style;
			if (Materials != null && idx<Materials.Length ) {
				return Materials[idx];
			}
			return null;
		}
	}
}
