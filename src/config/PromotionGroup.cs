/*
 * Lists promotion groups, with None as the zero default for no group.
 */
namespace aldetor.config
{
	public enum PromotionGroup
	{
		None,
		StarterKit,
		CrystalPromo,
		DarkMatterPromo
	}
}
