using Privitix.Nmea;
using WelmeRel.Online.Net.Email;
using Privitix.Message;

namespace WelmeRel.Online.Net.Providers.Command
{
    /// <summary>
    /// Builds the _MatchSmsRouteProvider command.
    /// </summary>
    public class MatchSmsRouteProviderCmdBuilder : FRCMD
    {
        /// <summary>
        /// Constructs a <code>MatchSmsRouteProviderCmdBuilder</code> object.
        /// </summary>
        /// <param name="strPhoneNumber">The phone number to match.</param>
        public MatchSmsRouteProviderCmdBuilder(string strPhoneNumber)
            : base(null,
            "_MatchSmsRouteProvider",
            new string[] { strPhoneNumber })
        {
        }
    }
}
