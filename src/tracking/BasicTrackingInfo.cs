namespace aldetor.tracking
{
    /// <summary>
    /// Basic tracking information we want to track for every event, present or future.
    /// </summary>
    public abstract class BasicTrackingInfo
    {
        /// <summary>
        /// The event name
        /// </summary>
        public string ev;

        /// <summary>
        /// The environment in which the game is running.
        /// </summary>
        /// <remarks>
        /// This is just so that we know whether the data is coming from 
        /// a test environment or a live one.
        /// </remarks>
        public string env;

        /// <summary>
        /// A/B test group identification.
        /// </summary>
        public string ab;

        /// <summary>
        /// Unix time-stamp.
        /// </summary>
        public int ts;

        /// <summary>
        /// Sequence number.
        /// </summary>
        /// <remarks>
        /// Used by the server to keep track of events in case of duplicate submissions.
        /// </remarks>
        public int seq;

        /// <summary>
        /// The software version.
        /// </summary>
        /// <remarks>
        /// This allows us to identify different software versions so that the server can
        /// adapt if needed.
        /// </remarks>
        public string v;

        /// <summary>
        /// Installation version.
        /// </summary>
        /// <remarks>
        /// See <see cref="aldetor.tracking.TrackingManager.TrackEvent"/>.
        /// </remarks>
        public string iv;

        /// <summary>
        /// The platform the game runs on.
        /// </summary>
        public string p;

        /// <summary>
        /// These public field names become the JSON keys of every tracked line, so renaming one
        /// changes what the server receives. TrackEvent does not assign this field.
        /// </summary>
        public string ip;
    }
}
