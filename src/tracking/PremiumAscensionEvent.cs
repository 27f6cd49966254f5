namespace aldetor.tracking
{
    using System;


    /// <summary>
    /// Premium ascension event.
    /// </summary>
    [Serializable]
    public class PremiumAscensionEvent
    {
        /// <summary>
        /// The dimension at the time of the ascension.
        /// </summary>
        public int dimension;

        /// <summary>
        /// The sector in the dimension at the time of the ascension event.
        /// </summary>
        public int sector;

        /// <summary>
        /// The type of the ascension.
        /// </summary>
        public string type;
    }
}
