/*
 * Inclusive integer ranges of sectors. A SectorList matches a sector when any of its ranges
 * contains it, and an empty list matches none.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
namespace aldetor.config {
	[ System.Serializable ]
	public class SectorRange {
		public int From;
		public int To;

		/// <summary>
		/// Both ends count: From 3 and To 5 accept 3, 4 and 5. A From above To accepts nothing.
		/// </summary>
		public bool Contains( int _val ) {
			if (_val<From) {
				return false;
			}

			if (_val>To) {
				return false;
			}

			return true;
		}
	}
	
	[ System.Serializable ]
	public class SectorList {
		public int DataVersion;
		public List<SectorRange> Ranges = new List<SectorRange>();

		public bool ContainsSector( int _sector ) {
			for (var i=0;i<Ranges.Count;i++) {
				if (Ranges[i].Contains(_sector)) {
					return true;
				}
			}
			return false;
		}
	}
}
