namespace aldetor.tracking
{
    using System;

    /// <summary>
    /// Currency spent event.
    /// </summary>
    [Serializable]
    public class CurrencySpentEvent
    {
        /// <summary>
        /// The context in which the item was bought.
        /// </summary>
        public string context;

        /// <summary>
        /// The item bought.
        /// </summary>
        public string item;

        /// <summary>
        /// The currency used to pay for it.
        /// </summary>
        public string currency;

        /// <summary>
        /// How much was payed for it.
        /// </summary>
        public float amount;
    }
}
