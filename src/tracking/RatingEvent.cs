namespace aldetor.tracking
{
    using System;

    /// <summary>
    /// Rating event.
    /// </summary>
    [Serializable]
    public class RatingEvent
    {
        /// <summary>
        /// The result of the rating.
        /// </summary>
        public string rating;

        /// <summary>
        /// Filled unchanged from the _count argument of TrackRating.
        /// </summary>
        public int count;
    }
}
