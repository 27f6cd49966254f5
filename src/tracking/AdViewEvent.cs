/*
 * Serializable payload for one ad popup view, which TrackingUtility records as an "adView" event.
 */
namespace aldetor.tracking
{
    using System;

    /// <summary>
    /// Ad view event.
    /// </summary>
    [Serializable]
    public class AdViewEvent
    {
        public string context;
        /// <summary>
        /// When false, TrackingUtility also reports the view to FacebookManager along with the
        /// successful flag.
        /// </summary>
        public bool dismissed;
        public bool available;
        public bool successful;
        public bool gemsPayed;
    }
}
