using Privitix.Nmea;

namespace WelmeRel.Online.Net.Providers.Command
{
    /// <summary>
    /// Builds the _SwapSmsRouteProviders command.
    /// </summary>
    public class SwapSmsRouteProvidersCmdBuilder : FRCMD
    {
        /// <summary>
        /// Constructs a <code>SwapSmsRouteProvidersCmdBuilder</code> object.
        /// </summary>
        public SwapSmsRouteProvidersCmdBuilder(int iProviderID, string strDirection)
            : base(null, "_SwapSmsRouteProviders", 0)
        {
            AddSentence(new FRVAL("ProviderID", iProviderID));
            AddSentence(new FRVAL("Direction", strDirection));
        }
    }
}
