namespace aldetor
{
	/// <summary>
	/// Defines all relevant common ship properties that are influenced by perks, relics
	/// and faction buffs.
	/// </summary>
	public enum ShipPropertyType
	{
		/// <summary>
		/// Only four property groups, with values 0 to 3 in declared order.
		/// </summary>
		MachineGun,
		Abilities,
		Missile,
		Hull
	}
}
