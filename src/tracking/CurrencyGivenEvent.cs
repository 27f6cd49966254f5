namespace aldetor.tracking
{
    using System;

    /// <summary>
    /// Currency given event.
    /// </summary>
    [Serializable]
    public class CurrencyGivenEvent
    {
        /// <summary>
        /// The context: usually an item ID.
        /// </summary>
        public string context;

        /// <summary>
        /// The currency's ID.
        /// </summary>
        public string currency;

        /// <summary>
        /// The amount of currency that we gave to the player.
        /// </summary>
        public float amount;
    }
}
