namespace aldetor.tracking
{
    using System;

    /// <summary>
    /// A purchase event.
    /// </summary>
    [Serializable]
    public class PurchaseEvent
    {
        /// <summary>
        /// The product ID.
        /// </summary>
        public string pid;

        /// <summary>
        /// An indicator to show if this event happened in the sandbox (true) or not (false).
        /// </summary>
        public bool sandbox;

        /// <summary>
        /// The currency used to pay for the purchase.
        /// </summary>
        /// <remarks>
        /// Note that this is the currency used by the store, not gems.
        /// </remarks>
        public string currency;

        /// <summary>
        /// How much was payed.
        /// </summary>
        public float amount;

        /// <summary>
        /// The order ID.
        /// </summary>
        public string orderId;
    }
}
