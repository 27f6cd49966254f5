namespace aldetor.statistics
{
    using System;
    using System.Collections.Generic;
    using savegame;

    /// <summary>
    /// Save data version 2.
    /// </summary>
    /// <remarks>
    /// All is the same as in <see cref="aldetor.statistics.SaveData_v01"/>, except that we also keep 
    /// track of how long the time the player plays in the current dimension.
    /// </remarks>
    [Serializable]
    public class SaveData_v02 : ISaveGameData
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
        /// Initializes a new instance of the <see cref="aldetor.statistics.SaveData_v02"/> class.
        /// </summary>
        /// <remarks>
        /// This is the second format of the save game version.
        /// </remarks>
        public SaveData_v02() { }

        /// <summary>
        /// The current version of the save data
        /// </summary>
        /// <value>The version.</value>
        public override int Version
        {
            get
            {
                // The same fields as version 1 plus DimensionStart and DimensionTime. The number
                // has to differ from version 1 so the two layouts can be told apart.
                return 2;
            }
        }

        /// <summary>
        /// Converts the save game data from one version to another.
        /// </summary>
        /// <returns>The converted save game data.</returns>
        /// <param name="_obj">The save game data to convert.</param>
        public static SaveData_v02 Convert(object _obj)
        {
            // Only the immediate predecessor's converter is named here. Data older than version 2
            // is routed through SaveData_v01.Convert, so each class links to the one before it and
            // the chain stays one step per version.
            return SaveGameUtil.ConvertSaveGame<SaveData_v02>(_obj, SaveData_v01.Convert);
        }
    }
}
