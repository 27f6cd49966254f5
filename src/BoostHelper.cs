/*
 * Boosts a base value for one query type: permanent boosts are applied first, then ship-part
 * boosts act on that result.
 */
using aldetor.util;
using UnityEngine;

namespace aldetor{
	public class BoostHelper {

		public static double CalculateBoostedValue(double _origin, BoostQueryType _query)
		{
			
			double value;
			value = BoostManager.Instance.CalculatePermanentBoosts (_origin, _query);
		
			value = ShipManager.Instance.CalculateShipPartBoost(value,_query);

			return value;
		}

	}

}
