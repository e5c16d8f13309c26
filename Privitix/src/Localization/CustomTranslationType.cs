/*
 * Custom translation kinds: Client, Server and ClientServer, valued 0 to 2.
 */
namespace Privitix.Localization
{
    public enum CustomTranslationType
    {
        Client,
        Server,
        ClientServer
    }
}
