namespace aldetor.tracking
{
    using System;

    /// <summary>
    /// Convenience class to help us track values of a certain type.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public class BasicTrackingEvent<T> : BasicTrackingInfo
    {
        /// <summary>
        /// The serializable event data.
        /// </summary>
        /// <value>The data.</value>
        public T data;
    }
}
