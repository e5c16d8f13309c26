/*
 * Builds a _SendRegistration command of NMEA type whose body holds four FRVAL sentences: host
 * name, port number, phone number and the unbranded flag, added in that order.
 */
using Privitix.Nmea;

namespace WelmeRel.Online.PairingService.Command
{
    public class SendRegistrationCmdBuilder : FRCMD
    {
        /// <summary>
        /// Leaves unbranded false when the caller gives no flag.
        /// </summary>
        public SendRegistrationCmdBuilder(string hostname, int portNumber, string phoneNumber) : this (hostname, portNumber, phoneNumber, false)
        {
        }

        public SendRegistrationCmdBuilder(string hostname, int portNumber, string phoneNumber, bool unbranded) : base(null, "_SendRegistration", ParameterType.Nmea, 0, null)
        {
            AddSentence(new FRVAL("HostName", hostname));
            AddSentence(new FRVAL("PortNumber", portNumber));
            AddSentence(new FRVAL("PhoneNumber", phoneNumber));
            AddSentence(new FRVAL("Unbranded", unbranded));
        }
    }
}
