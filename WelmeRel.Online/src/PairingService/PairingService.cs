/*
 * Pairs a connecting device with a phone number. While started, it listens for raw data on each
 * new connection that has no Device yet and reads that data as a $FRPAIR sentence holding a phone
 * number and an IMEI. An IMEI that already belongs to a device is answered with $FRPRS at once.
 * Otherwise the device row found by phone number or by temporary key is given the IMEI, saved and
 * answered with $FRPRS. Failures after parsing are logged and sent back as an FRERR for FRPAIR.
 */
using System;
using System.Xml.Serialization;
using Privitix.Reflection;
using Privitix.Directory;
using NLog;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using System.Text.RegularExpressions;
using Privitix.Nmea;
using WelmeRel.Online.Net;
using WelmeRel.Online.PairingService.DAO;
using WelmeRel.Online.PairingService.Command;

namespace WelmeRel.Online.PairingService
{
    [Loadable(Installable = true, Description = "Phone number to IMEI pairing service plugin")]
    public class PairingService : WelmeRel.Online.Directory.Service.ServicePlugin
    {
        private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();

        protected override void OnStart()
        {
            GateApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
            app.NewConnection += new GateApplication.NewConnectionHandler(application_NewConnection);
            app.Disconnected += new GateApplication.DisconnectedHandle(application_Disconnected);
        }

        protected override void OnStop()
        {
            GateApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
            // Removing with a new delegate instance works because removal matches on target and
            // method, not on the instance.
            app.NewConnection -= new GateApplication.NewConnectionHandler(application_NewConnection);
            app.Disconnected -= new GateApplication.DisconnectedHandle(application_Disconnected);
        }

        public override void Install(LoadableType typeInfo)
        {
            base.Install(typeInfo);

            // Installation also enables the service and then calls Update on it.
            this.Enabled = true;
            this.Update();
        }

        private void application_NewConnection(GateApplication service, NmeaListener nmeaListener, NmeaConnection nmeaConn)
        {
            try
            {
                // Only connections with no Device attached get the raw data handler; connections
                // already tied to a device are left alone.
                if (nmeaConn.Device == null)
                {
                    nmeaConn.RawDataToWelmeRelEvent += new NmeaConnection.RawDataToWelmeRelHandler(nmeaConn_RawDataToWelmeRelEvent);
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
            }
        }

        private void application_Disconnected(GateApplication service, NmeaListener nmeaListern, NmeaConnection nmeaConn)
        {
            try
            {
                // Mirrors the Device check made on connect before removing the handler.
                if (nmeaConn.Device == null)
                {
                    nmeaConn.RawDataToWelmeRelEvent -= new NmeaConnection.RawDataToWelmeRelHandler(nmeaConn_RawDataToWelmeRelEvent);
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
            }
        }

        private Sentence BytesToFRPAIR(byte[] data)
        {
            Parser parser = new Parser();
            // Only the first sentence parsed from the buffer is examined; anything after it is
            // ignored.
            parser.Write(data);
            Sentence sentence = parser.NextSentence();
            if (sentence == null || sentence.GetCommand() != "$FRPAIR")
            {
                return null;
            }
            else
            {
                return sentence;
            }
        }

        private void nmeaConn_RawDataToWelmeRelEvent(NmeaConnection nmeaConn, byte[] data)
        {
            Sentence FRPAIR;

            try
            {
                // Data that fails to parse returns without any reply.
                FRPAIR = BytesToFRPAIR(data);
            }
            catch
            {
                //The data isn't a correct FRPAIR sentence so let the default handler for the event handle it.
                return;
            }

            try
            {
                // Data that is not $FRPAIR also returns without a reply.
                if (FRPAIR == null) return;

                string phoneNumber = FRPAIR.GetField(1);
                string prefix;
                try
                {
                    // Strips every non-digit and prefixes '+', e.g. "+46 (70) 123" becomes
                    // "+4670123". A null field raises ArgumentNullException, which is an
                    // ArgumentException and is rethrown with the field in the message.
                    Regex rgx = new Regex("[^\\d]");
                    prefix = "+" + rgx.Replace(phoneNumber, "");
                }
                catch (ArgumentException e)
                {
                    throw new Exception("Tried to pair a device with an invalid phone number: " + FRPAIR.GetField(1), e);
                }

                //Change the leading '+' to '_' in the phone number
                phoneNumber = phoneNumber.Replace("+", "_");
                string imei = FRPAIR.GetField(2);

                Device device = new Device();
                try
                {
                    // Success means the IMEI already belongs to a device, so it is acknowledged
                    // without touching the device table. DeviceNotFoundException falls through to
                    // pairing; other exceptions reach the outer handler.
                    device.LoadByIMEI(imei);
                    
                    //Device exists continue as if we had paired with the device
                    SentenceBuilder FRPRS = new SentenceBuilder();
                    FRPRS.SetCommand("$FRPRS");
                    FRPRS.SetField(1, imei);
                    nmeaConn.WelmeRelToDevice(FRPRS.ToByteArray());
                    return;
                }
                catch (DeviceNotFoundException)
                {
                    //New registration, continue to process pairing
                }

                // The digits-only form is matched against phone_number and the underscored form,
                // e.g. "_4670123" from "+4670123", against imei as the temporary key.
                PairingWriterDAOSQL writerDAO = new PairingWriterDAOSQL(prefix, phoneNumber);

                // First case: one row matched and its IMEI is empty, so the number is still
                // unpaired.
                if (writerDAO.CanPhoneNumberBePaired())
                {
                    writerDAO.PairWithIMEI(imei);
                    // PairWithIMEI only changes the loaded row; Update writes it before the reply
                    // is sent.
                    writerDAO.Update();

                    SentenceBuilder FRPRS = new SentenceBuilder();
                    FRPRS.SetCommand("$FRPRS");
                    FRPRS.SetField(1, imei);
                    nmeaConn.WelmeRelToDevice(FRPRS.ToByteArray());
                }
                else if (writerDAO.CanTemporaryIMEIBePaired())
                {
                    // Second case: the single row holds the temporary key as its IMEI, which is
                    // replaced by the real one.
                    writerDAO.PairWithIMEI(imei);
                    writerDAO.Update();

                    SentenceBuilder FRPRS = new SentenceBuilder();
                    FRPRS.SetCommand("$FRPRS");
                    FRPRS.SetField(1, imei);
                    nmeaConn.WelmeRelToDevice(FRPRS.ToByteArray());
                }
                else
                {
                    throw new Exception("Tried to pair a device that can't be paired");
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                // The exception message goes back to the device inside an FRERR tagged FRPAIR.
                FRERR FRPAIR_Err = new FRERR("FRPAIR", e.Message);
                nmeaConn.WelmeRelToDevice(FRPAIR_Err.ToByteArray());
            }
        }        
    }
}
