/*
 * Asks the server whether SMS is configured by sending a CheckSmsConfigurationCmdBuilder command.
 * Outside the service it uses a trusted client connection, and inside the service it uses a direct
 * client connection as the current session user.
 */
using Privitix.Directory;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Net.Providers.Command;
using WelmeRel.Online.Net.Tcp;

namespace WelmeRel.Online.Net.Providers
{
    public class SmsConfigHelper
    {
        public static bool IsSmsConfigured()
        {
            GenericCmd response = null;
            if (!GateApplication.IsService)
            {
                WelmeRelClientTrust client = new WelmeRelClientTrust();
                client.ConnectTrusted();
                response = client.CmdToServer(new CheckSmsConfigurationCmdBuilder());
                client.Disconnect();
            }
            else
            {
                WelmeRelClientDirect client = new WelmeRelClientDirect();
                client.Connect(Session.CurrentSession.User as GateUser);                
                response = client.CmdToServer(new CheckSmsConfigurationCmdBuilder());
                client.Disconnect();
            }

            // The answer is the first response parameter read as a bool; a missing response or an
            // empty response counts as not configured.
            if (response != null && response.ParameterCount > 0)
            {
                return (bool)FRVAL.ToValue(response.GetParameter(0), typeof(bool));
            }
            return false;
        }
    }
}
