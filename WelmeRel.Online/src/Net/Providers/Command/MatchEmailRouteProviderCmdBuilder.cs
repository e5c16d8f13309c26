using Privitix.Nmea;

namespace WelmeRel.Online.Net.Providers.Command
{
    /// <summary>
    /// Builds the _MatchEmailRouteProvider command.
    /// </summary>
    public class MatchEmailRouteProviderCmdBuilder : FRCMD
    {
        /// <summary>
        /// Constructs a <code>MatchEmailRouteProviderCmdBuilder</code> object.
        /// </summary>
        /// <param name="strEmailAddress">The email address to match.</param>
        public MatchEmailRouteProviderCmdBuilder(string strEmailAddress)
            : base(null, 
            "_MatchEmailRouteProvider", 
            new string[] { strEmailAddress })
        {
        }
    }
}
