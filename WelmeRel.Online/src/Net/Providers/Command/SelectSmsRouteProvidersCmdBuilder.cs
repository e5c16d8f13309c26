using WelmeRel.Online.Net.Command;

namespace WelmeRel.Online.Net.Providers.Command
{
    /// <summary>
    /// Builds the _SelectSmsRouteProviders command.
    /// </summary>
    public class SelectSmsRouteProvidersCmdBuilder : SelectProvidersCmdBuilder
    {
        /// <summary>
        /// Constructs a <code>SelectSmsRouteProvidersCmdBuilder</code> object.
        /// </summary>
        public SelectSmsRouteProvidersCmdBuilder()
            : base("_SelectSmsRouteProviders")
        {
        }
    }
}
