namespace aldetor.statistics
{
    using System;
    using System.Collections.Generic;
    using savegame;

    /// <summary>
    /// Save data version 4.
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
    /// </remarks>
    [Serializable]
    public class SaveData_v04 : SaveGameDataV3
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
        /// Initializes a new instance of the <see cref="aldetor.statistics.SaveData_v04"/> class.
        /// </summary>
        public SaveData_v04() { }

        /// <summary>
        /// The current version of the save data
        /// </summary>
        /// <value>The version.</value>
        public override int Version
        {
            get
            {
                // Same fields as version 3, but the base is now the class SaveGameDataV3 instead
                // of an interface-named type. This value marks which base the stored data was
                // written with.
                return 4;
            }
        }

        /// <summary>
        /// Converts the save game data from one version to another.
        /// </summary>
        /// <returns>The converted save game data.</returns>
        /// <param name="_obj">The save game data to convert.</param>
        public static SaveData_v04 Convert(object _obj)
        {
            // Data older than version 4 is routed through SaveData_v03.Convert, so every earlier
            // format reaches this one by stepping through each version in order.
            return SaveGameUtil.ConvertSaveGame<SaveData_v04>(_obj, SaveData_v03.Convert);
        }
    }
}
