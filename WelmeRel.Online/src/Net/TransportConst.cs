namespace WelmeRel.Online.Net
{
    /// <summary>
    /// Transport names of the connections and listeners that carry no socket of their own
    /// (the socket ones answer "tcp", "udp" and "sms" themselves).
    /// </summary>
    public static class TransportConst
    {
        /// <summary>
        /// In-process connections (WelmeRelClientDirect and the direct listeners).
        /// </summary>
        public const string DIRECT = "direct";

        /// <summary>
        /// Connections and messages that come in by e-mail.
        /// </summary>
        public const string EMAIL = "email";
    }
}
