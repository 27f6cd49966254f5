/*
 * Serializable shop entry for one permanent boost type at a given count. Value and Cost re-read
 * that type's config from BoostManager on every access and evaluate it at CountingNumber.
 */
using aldetor.config;
using aldetor.savegame;
using UnityEngine;
using System;

namespace aldetor
{
	#region PermanBoostShopEntry
	[Serializable] public class PermanentBoostShopEntry
	{
		public BoostType Type;
		public int CountingNumber;

		#region methods

		public double Value
		{
			get { return BoostManager.Instance.GetPermanentBoostConfigByType (Type).Value.CalculateValue (CountingNumber); }
		}

		public double Cost
		{
			get { return BoostManager.Instance.GetPermanentBoostConfigByType (Type).Cost.CalculateValue (CountingNumber); }
		}

		#endregion
	}
	#endregion
}
