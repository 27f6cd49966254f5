namespace aldetor.tracking
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Ascension event.
    /// </summary>
    [Serializable]
    public class AscensionEvent
    {
        /// <summary>
        /// The dimension.
        /// </summary>
        public int dimension;

        /// <summary>
        /// The sector.
        /// </summary>
        public int sector;

        /// <summary>
        /// The amount of game play time.
        /// </summary>
        public double gameTime;

        /// <summary>
        /// The actual amount of time that has elapsed.
        /// </summary>
        public double realTime;

        /// <summary>
        /// The amount of dark matter that was collected.
        /// </summary>
        public double collectedDarkMatter;

        /// <summary>
        /// The ship level at the time of the ascension.
        /// </summary>
        public ShipLevelData shipLevel = new ShipLevelData();
        
        /// <summary>
        /// The permanant boosts available at the time of the ascensions.
        /// </summary>
        public List<PermanantBoostEntry> boosts = new List<PermanantBoostEntry>();
    }
}
