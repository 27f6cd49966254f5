/*
 * Lists wallet values a condition can test: currencies, purchase count and time since purchase.
 */
namespace aldetor.conditions
{
	public enum WalletConditionType
	{
		Credits,
		Diamonds,
		DarkMatter,
		PremiumPurchaseCount,
		SecondsSinceLastPurchase
	}
}
