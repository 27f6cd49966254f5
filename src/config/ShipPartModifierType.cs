/*
 * Lists the stat modifiers a ship part can carry, with None as the zero default.
 */
namespace aldetor.config
{
	public enum ShipPartModifierType
	{
		None,
		Gold,
		Hull,
		Shield,
		CritDmg,
		CritChance,
		MachineGunDmg,
		AbilityDmg,
		MissileDmg,
		LaserDmg,
		HyperDrive,
		Damage,
		AutoTapMissiles,
		MissileCount
	}
}
