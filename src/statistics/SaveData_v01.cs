namespace aldetor.statistics
{
    using System;
    using System.Collections.Generic;
    using savegame;

    /// <summary>
    /// Save data version 1.
    /// </summary>
    /// <remarks>
    /// The save data keeps track of the following:
    /// 
    /// * When did the player arrive in the current sector
    /// * How long it took the player to get where he is
    /// * How many times clicked in the current sector
    /// * How many times activated the missle storms
    /// * How many times used certain abilities in the current sector
    /// * How many times Autotap was active in the current sector
    /// </remarks>
    [Serializable]
    public class SaveData_v01 : ISaveGameData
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
        /// Initializes a new instance of the <see cref="aldetor.statistics.SaveData_v01"/> class.
        /// </summary>
        /// <remarks>
        /// This is the first format of the format save game version.
        /// </remarks>
        public SaveData_v01() { }

        /// <summary>
        /// The current version of the save data
        /// </summary>
        /// <value>The version.</value>
        public override int Version
        {
            get
            {
                // Each save format returns its own fixed number. Version 1 must stay distinct from
                // the numbers returned by SaveData_v02 to SaveData_v04.
                return 1;
            }
        }

        /// <summary>
        /// Converts the save game data from one version to another.
        /// </summary>
        /// <returns>The converted save game data.</returns>
        /// <param name="_obj">The save game data to convert.</param>
        public static SaveData_v01 Convert(object _obj)
        {
            // Passing null as the older-format converter makes version 1 the end of the chain.
            // SaveData_v02.Convert hands its older data to this method.
            return SaveGameUtil.ConvertSaveGame<SaveData_v01>(_obj, null);
        }
    }
}
