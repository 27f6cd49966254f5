namespace aldetor.tracking
{
    using System;

    /// <summary>
    /// Install event.
    /// </summary>
    [Serializable]
    public class InstallEvent
    {
    }
}
