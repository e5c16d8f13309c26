/*
 * Plugs the ZalmeNex protocol into the SMS listener framework. It reports the protocol ID and
 * builds one ZalmeNexSmsConnection for each phone number it is asked for. It installs the protocol
 * when started and enables itself when installed.
 */
using WelmeRel.Online.Net.Tcp;
using Privitix.Reflection;
using NLog;
using Privitix.Message;
using WelmeRel.Online.Net.Sms;
using Privitix.Message.Sms;

namespace WelmeRel.ZalmeNex
{
    /// <summary>
    /// SMS listener for ZalmeNex; it can be installed and creates one connection per phone number.
    /// </summary>
    [LoadableAttribute(Installable = true, Description = "ZalmeNex Protocol over SMS")]
    public class ZalmeNexSmsListener : SmsListener
    {
        public override string ProtocolID
        {
            get
            {
                return "ZalmeNex";
            }
        }

        #region Implementation of SmsListener

        public override SmsConnection CreateSmsConnection(MSISDN msisdn)
        {
            return new ZalmeNexSmsConnection(msisdn);
        }

        #endregion

        #region START
        protected override void OnStart()
        {
            // A protocol built with no connection is used only to call InstallProtocol, and this
            // runs before the base listener starts.
            ZalmeNexProtocol protocol = new ZalmeNexProtocol(null);
            protocol.InstallProtocol();

            base.OnStart();
        }

        public override void Install(Privitix.Reflection.LoadableType typeInfo)
        {
            // Enabled is set before base.Install runs.
            this.Enabled = true;
            base.Install(typeInfo);
        }

        #endregion
    }
}
