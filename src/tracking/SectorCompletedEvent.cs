namespace aldetor.tracking
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Sector completed event.
    /// </summary>
    [Serializable]
    public class SectorCompletedEvent
    {
        /// <summary>
        /// The completed sector.
        /// </summary>
        public int sector;

        /// <summary>
        /// The dimension the play was during this sector.
        /// </summary>
        public int dimension;

        /// <summary>
        /// How much time did the player spend exploring this sector?
        /// </summary>
        public double gameTime;

        /// <summary>
        /// How long has it taken the player in real time to finish this sector?
        /// </summary>
        public double realTime;

        /// <summary>
        /// The number of clicks the player used to progress through this sector.
        /// </summary>
        public int clicks;

        /// <summary>
        /// How many times was the auto-tap option used in this sector?
        /// </summary>
        public int autoTaps;

        /// <summary>
        /// How many times were storm missles used?
        /// </summary>
        public int missileStorms;

        /// <summary>
        /// The level of the player's vessel at the end of this sector.
        /// </summary>
        public ShipLevelData shipLevel = new ShipLevelData();

        /// <summary>
        /// How often was each ability used in this sector.
        /// </summary>
        public List<AbilityUsageEntry> abilityUsage = new List<AbilityUsageEntry>();

        /// <summary>
        /// How often did the player click on the permanant boosts?
        /// </summary>
        public List<PermanantBoostEntry> boosts = new List<PermanantBoostEntry>();
    }
}
