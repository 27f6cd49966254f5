namespace aldetor.tracking
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Shop event.
    /// </summary>
    [Serializable]
    public class ShopEvent
    {
        /// <summary>
        /// The dimension at which the shop was opened.
        /// </summary>
        public int dimension;

        /// <summary>
        /// The sector at which the shop was opened.
        /// </summary>
        public int sector;

        /// <summary>
        /// The context of how the shop was opened.
        /// </summary>
        public string context;

        /// <summary>
        /// Was anything bought from the shop.
        /// </summary>
        public bool purchased;

        /// <summary>
        /// Did the user buy something premium from the shop.
        /// </summary>
        public bool premium;

        /// <summary>
        /// The list of stuff bought from the shop.
        /// </summary>
        public List<string> items;
    }
}
