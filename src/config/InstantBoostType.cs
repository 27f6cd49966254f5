/*
 * Lists instant boost kinds covering currencies, machine gun and missile boosts, and missile
 * storms.
 */
namespace aldetor.config
{
	public enum InstantBoostType
	{
		Credits,
		Diamonds,
		MGSpeed,
		MissileStorm,
		MGDamage,
		MissileDamage	
	}
}
