using WelmeRel.Online.Net.Command;

namespace WelmeRel.Online.Net.Providers.Command
{
    /// <summary>
    /// Builds the _SelectEmailRouteProviders command.
    /// </summary>
    public class SelectEmailRouteProvidersCmdBuilder : SelectProvidersCmdBuilder
    {
        /// <summary>
        /// Constructs a <code>SelectEmailRouteProvidersCmdBuilder</code> object.
        /// </summary>
        public SelectEmailRouteProvidersCmdBuilder()
            : base("_SelectEmailRouteProviders")
        {
        }
    }
}
