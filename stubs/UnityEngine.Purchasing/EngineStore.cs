// Test-side part of the billing stand-in: the price it shows and the one way a purchase can be paid.
namespace StandIn
{
    public static partial class Engine
    {
        internal static bool nextPurchasePaid;

        /// <summary>Price and currency of every product, read when the store initializes.</summary>
        internal static decimal StorePrice = 0.99m;
        internal static string StoreCurrency = "USD";

        /// <summary>For tests only: the next InitiatePurchase answers paid (ProcessPurchase with a receipt).</summary>
        public static void CompleteNextPurchaseForTest()
        {
            nextPurchasePaid = true;
        }
    }
}
