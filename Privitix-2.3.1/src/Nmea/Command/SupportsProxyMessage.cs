/*
 * Builds a "_SupportsProxyMessage" command whose single parameter is the transport.
 */
namespace Privitix.Nmea.Command
{
    public class SupportsProxyMessage : FRCMD {
        public SupportsProxyMessage(string strTransport) : base(null, "_SupportsProxyMessage", new string[]{strTransport}) {}

    }
}
