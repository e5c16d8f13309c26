using Privitix.Message;

namespace WelmeRel.Online.Net
{
    /// <summary>
    /// Specialized MessageListener for listening on Nmea messages 
    /// </summary>
    public abstract class MessageListener : NmeaListener
    {
        /// <summary>
        /// Two abstract hooks per provider message: a compatibility check and delivery.
        /// </summary>
        public abstract bool IsCompatible(ProviderMessage message);
        public abstract void MessageFromProvider(ProviderMessage message);
    }
}
