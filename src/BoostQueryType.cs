/*
 * Lists the boosted stats a caller can query, covering weapons, abilities, hull, shield,
 * currencies and crits.
 */
namespace aldetor
{
	public enum BoostQueryType
	{
		MissileDamage,
		MachineGunSpeed,
		MachineGunDamage,
		AbilityValue,
		Hull,
		CreditsDropLevel,
		DarkMatter,
		LaserDamage,
		AbilityDamage,
		Shield,
		CreditsDrop,
		BombDamage,
		AutoTapMissileCount,
		MissileMultiplicator,
		CritChance,
		CritFactor
	}
}
