/*
 * Builds a _SendSettingsTemplateQueued command routed to one device over tcp. It carries the
 * device ID, the transport name and the setting profile ID as FRVAL values. The route's device ID
 * is formatted with the invariant culture.
 */
using Privitix.Nmea;
using System.Globalization;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command.Template;

namespace WelmeRel.Online.Command
{
    public class SendSettingsTemplateQueuedCmdBuilder : FRCMD
    {
        public SendSettingsTemplateQueuedCmdBuilder(int iDevice, string strTransport, int strData)
            : base(null, "_SendSettingsTemplateQueued", 0)
        {
            SetRoute(new ROUTE("device", iDevice.ToString(CultureInfo.InvariantCulture), "tcp"));
            AddSentence(new FRVAL("DeviceID", iDevice));
            AddSentence(new FRVAL("Transport", strTransport)); 
            AddSentence(new FRVAL("SettingProfileId", strData));        
        }
    }
}
