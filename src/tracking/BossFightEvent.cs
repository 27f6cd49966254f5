namespace aldetor.tracking
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Boss fight event.
    /// </summary>
    [Serializable]
    public class BossFightEvent
    {
        /// <summary>
        /// The sector in which the fight took place.
        /// </summary>
        public int sector;

        /// <summary>
        /// The dimension in which the fight took place.
        /// </summary>
        public int dimension;

        /// <summary>
        /// The amount of game play while the fight took place.
        /// </summary>
        public double gameTime;

        /// <summary>
        /// The amount of real time while the fight took place.
        /// </summary>
        public double realTime;

        /// <summary>
        /// The result of the fight.
        /// </summary>
        public bool result;

        /// <summary>
        /// Number of clicks in the sector.
        /// </summary>
        public int clicks;

        /// <summary>
        /// Auto-tap usage.
        /// </summary>
        public int autoTaps;

        /// <summary>
        /// Missile storms used.
        /// </summary>
        public int missileStorms;

        /// <summary>
        /// Number of repairs.
        /// </summary>
        public int repairs;

        /// <summary>
        /// The ship's level by the time the fight ended.
        /// </summary>
        public ShipLevelData shipLevel = new ShipLevelData();

        /// <summary>
        /// How often did the player resort to using the abilities of the ship?
        /// </summary>
        public List<AbilityUsageEntry> abilityUsage = new List<AbilityUsageEntry>();

        /// <summary>
        /// How often did the player resort to the permanant boosts?
        /// </summary>
        public List<PermanantBoostEntry> boosts = new List<PermanantBoostEntry>();
    }
}
