namespace aldetor.tracking
{
    using System;

    /// <summary>
    /// Beta upgrade event.
    /// </summary>
    [Serializable]
    public class BetaUpgradeEvent
    {
        /// <summary>
        /// Did we manage to update it or not?
        /// </summary>
        public bool succeed;
    }
}
