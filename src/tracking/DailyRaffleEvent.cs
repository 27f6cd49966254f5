namespace aldetor.tracking
{
    using System;

    /// <summary>
    /// Daily raffle event.
    /// </summary>
    [Serializable]
    public class DailyRaffleEvent
    {
        /// <summary>
        /// What day was it when the user logged in to receive his award?
        /// </summary>
        public int day;

        /// <summary>
        /// What type of stuff did we get this time?
        /// </summary>
        public string type;

        /// <summary>
        /// How much stuff did we get this time.
        /// </summary>
        public double amount;
    }
}
