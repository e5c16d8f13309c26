namespace Privitix.Scripting
{
    /// <summary>
    /// Script type, regulates where the scripts can be used
    /// </summary>
    public enum ScriptType : int
    {
        /// <summary>
        /// Field script (calculated field)
        /// </summary>
        Field = 1,
        /// <summary>
        /// Event script (XBAP trigger)
        /// </summary>
        Event = 2,

        /// <summary>
        /// Link script, identifies a linking umbrella
        /// </summary>
        Link = 3,

        /// <summary>
        /// Notifier script (used in the EventNotificationHandler)
        /// </summary>
        Notifier = 4,


        /// <summary>
        /// Click script (used on the tracking objects)
        /// </summary>
        Click = 8,

        /// <summary>
        /// Web service for the GWSDispatcher
        /// </summary>
        WebService = 16,
    }
}
