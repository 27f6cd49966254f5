namespace aldetor.statistics
{
    using System;
    using System.Collections.Generic;
    using savegame;

    /// <summary>
    /// Save data version 3.
    /// </summary>
    /// <remarks>
    /// The save data keeps track of the following:
    /// 
    /// * What is the player’s current sector.
    /// * When did the player arrive in the current sector
    /// * How long it took the player to get where he is
    /// * When did the player arrive in the current dimension.
    /// * How long the time the player plays in the current dimension.
    /// * How many times has the player clicked in the current sector
    /// * How many times has autotap been used in the current sector
    /// * How many time did the player use storm missles in the current sector
    /// * A record of how many times certain skill was used.
    /// 
    /// It holds the same data as <see cref="aldetor.statistics.SaveData_v02"/>.
    /// </remarks>
    [Serializable]
    public class SaveData_v03 : ISaveGameDataV2
    {
        /// <summary>
        /// What is the player’s current sector.
        /// </summary>
        public int Sector = 1;

        /// <summary>
        /// A date marking the starting point of the player’s progress in the current sector.
        /// </summary>
        public DateTime SectorStart = System.DateTime.UtcNow;

        /// <summary>
        /// Used to accumulate the time it took the player to reach where he is now.
        /// </summary>
        public float SectorTime;

        /// <summary>
        /// The current dimension.
        /// </summary>
        public int Dimension;

        /// <summary>
        /// How many times has the player clicked.
        /// </summary>
        public int SectorClicks;

        /// <summary>
        /// How many times has auto-tap been used;
        /// </summary>
        public int SectorAutoTaps;

        /// <summary>
        /// How many time did the player use storm missles.
        /// </summary>
        public int SectorMissileStorms;
        
        /// <summary>
        /// A record of how many times certain skill was used.
        /// </summary>
        public Dictionary<string, int> SectorAbilityUsage = new Dictionary<string, int>();

        /// <summary>
        /// A date marking the starting point of the player’s progress in the current dimension.
        /// </summary>
        public DateTime DimensionStart = System.DateTime.UtcNow;

        /// <summary>
        /// Used to accumulate the time it took the player to reach the current dimension.
        /// </summary>
        public double DimensionTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="aldetor.statistics.SaveData_v03"/> class.
        /// </summary>
        public SaveData_v03() { }

        /// <summary>
        /// The current version of the save data
        /// </summary>
        /// <value>The version.</value>
        public override int Version
        {
            get
            {
                // The field list matches version 2 exactly; what changes is the base type, now
                // ISaveGameDataV2. This number is what distinguishes the two stored layouts, so it
                // must not be reused.
                return 3;
            }
        }

        /// <summary>
        /// Converts the save game data from one version to another.
        /// </summary>
        /// <returns>The converted save game data.</returns>
        /// <param name="_obj">The save game data to convert.</param>
        public static SaveData_v03 Convert(object _obj)
        {
            // Older formats are routed through SaveData_v02.Convert, which in turn reaches
            // SaveData_v01.Convert. A new version 5 should name this class's successor,
            // SaveData_v04.Convert, not any older one.
            return SaveGameUtil.ConvertSaveGame<SaveData_v03>(_obj, SaveData_v02.Convert);
        }
    }
}
