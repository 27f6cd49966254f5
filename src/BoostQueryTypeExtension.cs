/*
 * Tells whether a boost query type combines additively; only AutoTapMissileCount and CritChance
 * are in the set, and every other type returns false.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor
{
	public static class BoostQueryTypeExtension
	{
		private static HashSet<BoostQueryType> additives = new HashSet<BoostQueryType> {
			BoostQueryType.AutoTapMissileCount,
			BoostQueryType.CritChance,
		};

		public static bool isAdditive(this BoostQueryType _type)
		{
			return additives.Contains(_type);
		}
	}
}
