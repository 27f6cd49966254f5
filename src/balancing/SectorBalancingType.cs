/*
 * Lists per-sector balancing values for enemies, bosses, medkit cost, dark matter and missile
 * storms.
 */
namespace aldetor.balancing
{
	public enum SectorBalancingType
	{
		EnemyHealth,
		EnemyCredits,
		EnemyCount,
		EnemyDPS,
		EnemyDamage,
		BossDPS,
		BossHealth,
		ImmediateMedKitCost,
		DarkMatter,
		DarkMatterMultiplicator,
		MissileStormCount
	}
}
