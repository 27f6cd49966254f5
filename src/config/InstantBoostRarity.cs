/*
 * Lists instant boost rarities, with Silver as zero and Gold as one.
 */
namespace aldetor.config
{
	public enum InstantBoostRarity
	{
		Silver, Gold
	}
}
