namespace aldetor.tracking
{
    using System;

    /// <summary>
    /// Ability usage entry.
    /// </summary>
    [Serializable]
    public class AbilityUsageEntry
    {
        /// <summary>
        /// The ability's name.
        /// </summary>
        public string ability;

        /// <summary>
        /// Usage count.
        /// </summary>
        public int count;
    }
}
