/*
 * Lists ship part rarity tiers, numbered 0 for Common up to 4 for Unique.
 */
namespace aldetor.config
{
	public enum ShipPartRarity
	{
		Common,
		Advanced,
		Rare,
		Elite,
		Unique
	}
}
