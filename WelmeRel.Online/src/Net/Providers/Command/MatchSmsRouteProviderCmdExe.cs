using System;
using Privitix.Nmea;
using WelmeRel.Online.Command;
using WelmeRel.Online.Net.Command;
using NLog;
using WelmeRel.Online.Notification;
using System.Net.Sockets;
using System.IO;
using Privitix.Directory;
using Privitix.Message;

namespace WelmeRel.Online.Net.Providers.Command
{
    /// <summary>
    /// This command takes a phone number as parameter.
    /// It matches the provided phone number against all known sms route-providers.
    /// </summary>
    [Privitix.Reflection.Loadable(
     Installable = true,
     Description = "Returns the matching provider for given phone number.")]
    public class MatchSmsRouteProviderCmdExe : SystemCmd
    {
        /// <summary>
        /// Log to indicate warnings / errors etc.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public override void Begin()
        {
            // Nothing to do
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            // Nothing to do
        }

        public override void Rollback()
        {
            // Nothing to do
        }

        public override void Commit()
        {
            // For the moment we are using the _MatchSmsRouteProvider to update the device's MSISDN.
            // Therefore we need to use an empty device that isn't in use somewhere.
            WelmeRel.Online.Directory.Device devTemp = new WelmeRel.Online.Directory.Device();
            bool bUsesTestDevice = false;

            // devTemp is declared outside the try so the finally can clear its MSISDN even after a
            // failure.
            try
            {
                QueuedMessageProvider provider = null;

                // Get the phone number from the command
                string strPhoneNumber = FRCMD.GetParameter(0);

                MSISDN? msisdn;

                // After a successful TryParse msisdn has a value, so the HasValue check below
                // always passes on this path.
                if (!MSISDN.TryParse(strPhoneNumber, out msisdn))
                {
                    throw new ArgumentException("Paramater 0 not a valid phone number in _MatchSmsRouteProvider");
                }

                // Construct a temporary SmsMessage with the phone-number.
                // This is needed since we want to use the logic in SmsRouteProvider.MatchMessage()
                // which take's a SmsMessage object as parameter.
                Privitix.Message.Sms.SmsMessage dummyMessage = new Privitix.Message.Sms.SmsMessage("", msisdn.Value, DateTime.UtcNow);

                if (msisdn.HasValue)
                {
                    try
                    {
                        // Matching needs a device that owns the number: a device already holding
                        // it is reused; otherwise the _SMSTESTDEVICE is given the number.
                        try
                        {
                            // Try to find the device connected to this phone-number.
                            devTemp.LoadByMSISDN(msisdn.Value);
                        }
                        catch (DeviceNotFoundException)
                        {
                            // Create a temporary device connection with which we can update the MSISDN.
                            // We need to update the MSISDN since this action will trigger an update
                            // in the WelmeRel.Online.Net.Providers.Providermanager.
                            // Using the _SMSTESTDEVICE from the _SMSTESTUSER that was setup during installation.
                            // Note: The _SMSTEST DEVICE is internal and not connected to real device, but should still work
                            // for routing of sms messages.
                            bUsesTestDevice = true;
                            GateUser smstestUser = new GateUser();
                            // The _SMSTESTUSER is created, inactive, when it does not exist, so
                            // later lookups find it.
                            try
                            {
                                smstestUser.LoadByUsername(Privitix.Directory.User.SMSTEST_USERNAME);
                            }
                            catch (Privitix.Directory.DAO.UserNotFoundException)
                            {
                                smstestUser.Username = Privitix.Directory.User.SMSTEST_USERNAME;
                                smstestUser.IsActivated = false;
                                smstestUser.Update();
                            }

                            try
                            {
                                try
                                {
                                    // Note: This loads the _SMSTESTDEVICE with Privitix.Directory.User.SMSTEST_USER as owner.
                                    devTemp.LoadByNameAndOwner("_SMSTESTDEVICE", smstestUser);
                                }
                                catch (DeviceNotFoundException)
                                {
                                    // A new device is only filled in here; the finally below saves
                                    // it once, together with the MSISDN.
                                    devTemp.DeviceName = "_SMSTESTDEVICE";
                                    devTemp.DeviceOwnerID = smstestUser.ID;
                                    devTemp.ProtocolID = "WelmeRel";
                                    //Don't update to the DB now, the MSISDN will be updated in the finally below
                                    //so we only need to update once!
                                }
                            }
                            finally
                            {
                                // Runs whether or not the device was found, so the number is
                                // always stored on devTemp before matching.
                                devTemp.MSISDN = msisdn.Value;
                                devTemp.Update();
                            }
                        }
                    }
                    finally
                    {
                        // Runs even if saving the device fails, so the message carries whatever
                        // owner devTemp holds; the provider manager uses it as the client user.
                        dummyMessage.ClientUserID = devTemp.DeviceOwnerID;
                    }

                    // Get the provider with this sms-message.
                    NmeaServiceApplication nsa = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();

                    provider = nsa.ProviderManager.GetMatchingSmsProvider(dummyMessage);
                }

                // The reply has one field: the provider name, or an empty string when none
                // matches.
                FRRET ret = new FRRET(null, FRCMD.Command, new string[]{
                    provider == null? string.Empty : provider.Name    //<------Name of provider!
                });

                NmeaConnection.WelmeRelToProtocol(ret.ToSentence());
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw new GateCmdException(e.Message, e);
            }
            finally
            {
                //If our new device was created remove the MSISDN to "release" it!
                //So number can be assigned to a device.
                if (bUsesTestDevice && !devTemp.IsNew)
                {
                    //Delete the devices MSISDN!
                    devTemp.MSISDN = MSISDN.Empty;
                    // Only the _SMSTESTDEVICE, once saved, has its MSISDN cleared again here;
                    // a real device that held the number before this command keeps it.
                    devTemp.Update();
                }
            }
        }

        public override string Name
        {
            get { return "_MatchSmsRouteProvider"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }
    }
}
