namespace aldetor.statistics
{
    using System.Collections.Generic;

    /// <summary>
    /// Class handling the statistics around shop openings.
    /// </summary>
    public class ShopStatistics
    {
        /// <summary>
        /// The singleton instance of the class.
        /// </summary>
        private static ShopStatistics instance;

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        /// <remarks>
        /// This method does not check for existance of other instances, so keep that in mind. 
        /// </remarks>
        /// <value>The singleton instance.</value>
        public static ShopStatistics Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ShopStatistics();
                }
                
                return instance;
            }
        }

        /// <summary>
        /// Holds the context of the first open statement for the shop.
        /// </summary>
        private string openingContext;

        /// <summary>
        /// The current number of nested shopping areas.
        /// </summary>
        private int contextCount;
        
        /// <summary>
        /// Gets the first context opening the shop.
        /// </summary>
        /// <value>The opening context.</value>
        public string OpeningContext 
        {
            get
            {
                // Both null and empty fall back to "unknown". This is also the value before the
                // first OpenContext call.
                if(! string.IsNullOrEmpty(openingContext))
                {
                    return openingContext;
                }
                else
                {
                    return "unknown";
                }
            }   

        }

        /// <summary>
        /// Gets the current number of context areas.
        /// </summary>
        /// <value>The context count.</value>
        public int ContextCount
        {
            get
            {
                return contextCount;
            }

        }

        /// <summary>
        /// Opens a new context area.
        /// </summary>
        /// <param name="_context">The new context.</param>
        /// <remarks>
        /// If the number of contexts is 0, the context will be remembered as the opening one,
        /// and the shop is marked as not used for a purchase.
        /// </remarks>
        public void OpenContext(string _context) 
        {
            // Only the outermost open resets the session. Nested opens keep the first context, the
            // premium flag and the purchase list collected so far.
            if(contextCount == 0)
            {
                openingContext = _context;
                wasPremiumPurchase = false;
                purchases.Clear();
            }

            contextCount += 1;
        }

        /// <summary>
        /// Closes up the last context.
        /// </summary>
        public void CloseContext() {

            // Opens and closes must be paired. The reset above only happens when the count is back
            // at exactly 0, so an extra close leaves it below 0 and the next open starts no new
            // session.
            contextCount -= 1;
        }

        /// <summary>
        /// Denotes wether any of the stuff purchased was a premium item.
        /// </summary>
        private bool wasPremiumPurchase;

        /// <summary>
        /// Gets a value indicating whether any of the stuff purchased was a premium item.
        /// </summary>
        /// <value><c>true</c> if premimum purchase; otherwise, <c>false</c>.</value>
        public bool WasPremiumPurchase 
        {
            get
            {
                return wasPremiumPurchase;
            }
        }
        
        /// <summary>
        /// Makes sure we know a premium item was purchased in this session.
        /// </summary>
        /// <param name="_product">A premium item purchased by the player.</param>
        public void MarkPremiumPurchase(string _product) {

            // A premium purchase is also added to the purchase list, so Purchases holds both
            // premium items and those from AddPurchase.
            wasPremiumPurchase = true;
            purchases.Add(_product);
        }

        /// <summary>
        /// A set of things purchased in this session.
        /// </summary>
        List<string> purchases = new List<string>();

        /// <summary>
        /// Gets the purchases.
        /// </summary>
        /// <value>The purchases.</value>
        public List<string> Purchases
        {
            get
            {
                // This returns the live list, not a copy. The next outermost OpenContext clears
                // this same instance.
                return purchases;
            }
        }

        /// <summary>
        /// Adds a purchase for tracking purposes.
        /// </summary>
        /// <param name="_product">The product bought by the user.</param>
        public void AddPurchase(string _product)
        {
            // Duplicates are kept, so buying the same product twice lists it twice.
            purchases.Add(_product);
        }
    }
}
