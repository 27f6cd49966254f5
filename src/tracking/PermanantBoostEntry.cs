namespace aldetor.tracking
{
    using System;

    /// <summary>
    /// Permanant boost entry.
    /// </summary>
    [Serializable]
    public class PermanantBoostEntry
    {
        /// <summary>
        /// The type of boost.
        /// </summary>
        public BoostType type;

        /// <summary>
        /// The level.
        /// </summary>
        public int level;
    }
}
