namespace aldetor.tracking
{
    using System;

    /// <summary>
    /// The start of the game play session.
    /// </summary>
    [Serializable]
    public class SessionStartEvent
    {
    }
}
