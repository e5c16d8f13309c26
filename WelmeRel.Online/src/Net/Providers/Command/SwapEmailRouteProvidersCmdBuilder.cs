using Privitix.Nmea;

namespace WelmeRel.Online.Net.Providers.Command
{
    /// <summary>
    /// Builds the _SwapEmailRouteProviders command.
    /// </summary>
    public class SwapEmailRouteProvidersCmdBuilder : FRCMD
    {
        /// <summary>
        /// Constructs a <code>SwapEmailRouteProvidersCmdBuilder</code> object.
        /// </summary>
        public SwapEmailRouteProvidersCmdBuilder(int iProviderID, string strDirection)
            : base(null, "_SwapEmailRouteProviders", 0)
        {
            // Named values; the receiver reads ProviderID as int and Direction as "MoveUp" or
            // "MoveDown", ignoring case.
            AddSentence(new FRVAL("ProviderID", iProviderID));
            AddSentence(new FRVAL("Direction", strDirection));
        }
    }
}
