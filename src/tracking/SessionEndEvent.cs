namespace aldetor.tracking
{
    using System;

    /// <summary>
    /// The end of game play session.
    /// </summary>
    [Serializable]
    public class SessionEndEvent
    {
        /// <summary>
        /// Written as the JSON key "duration". Its unit is set by whoever fills it.
        /// </summary>
        public double duration;
    }
}
