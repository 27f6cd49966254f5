namespace aldetor.tracking
{
    using System;

    /// <summary>
    /// Ship level data.
    /// </summary>
    [Serializable]
    public class ShipLevelData
    {
        /// <summary>
        /// The Machine Gun's level.
        /// </summary>
        public int mg;

        /// <summary>
        /// The Missile's level.
        /// </summary>
        public int missile;

        /// <summary>
        /// The Shield's level.
        /// </summary>
        public int shield;

        /// <summary>
        /// The Ability's level.
        /// </summary>
        public int ability;
    }
}
