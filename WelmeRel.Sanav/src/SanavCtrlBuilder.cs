/*
 * Frames control sentences and looks up per-user device settings. As a SentenceBuilder it supplies
 * fixed one-byte prefix and postfix arrays, declares that no checksum is used, and wraps each
 * framed byte array in a SanavCtrlSentence. The static helpers read a user's stored device
 * username or password. BuildSanavTransport turns a transport description into the numeric code
 * listed in its comment.
 */
using System;
using System.Linq;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Directory;

namespace WelmeRel.Sanav
{
    public class SanavCtrlBuilder : SentenceBuilder
    {
        /// <summary>
        /// Static arrays shared by every builder and returned by reference from GetPrefix and
        /// GetPostfix, so changing their contents would change framing everywhere.
        /// </summary>
        private static byte[] m_arrPrefix = new byte[] { 35 };
        private static byte[] m_arrPostfix = new byte[] { 42 };

        /// <summary>
        /// Build device username from the user directory
        /// </summary>
        public static string BuildDeviceUsername(int iUser)
        {
            UserSettings userDirSettings = new UserSettings();
            // Loads only this one setting for the user under the "Sanav" key before GetValue reads
            // it; the as-cast gives null if the stored value is not a string.
            userDirSettings.LoadByKey("Sanav", iUser, "DeviceUsername");
            return userDirSettings.GetValue("DeviceUsername", null, typeof(string), "username") as string;
        }

        /// <summary>
        /// Build device password from the user directory
        /// </summary>
        public static string BuildDevicePassword(int iUser)
        {
            UserSettings userDirSettings = new UserSettings();
            userDirSettings.LoadByKey("Sanav", iUser, "DevicePassword");
            return userDirSettings.GetValue("DevicePassword", null, typeof(string), "0000") as string;
        }

        public static int BuildSanavTransport(string strTransport)
        {
            int iTransport = 0;
            // Lower-casing and trimming let " SMS+TCP " match. Combinations are tested by
            // substring before single transports by exact match, so order decides: "sms+tcp+udp"
            // stops at the TCP test and gives 6, and "sms+https" contains "http" and gives 0.
            string l_strTransport = strTransport.ToLower().Trim();

            /* 0 Agreement SMS+HTTPSAgreement
             * SMS+HTTP
             * 1 Agreement SMS+EmailSMS+Email
             * 2 Agreement HTTPS
             * 3 Agreement Email
             * 4 SMS
             * 6 Agreement SMS+TCPSMS+TCP
             * 7 TCP
             * 8 Agreement SMS+UDPSMS+UDP
             * 9 UDP */
            
            // Agreement SMS+HTTP
            if (l_strTransport.IndexOf("sms") != -1 && l_strTransport.IndexOf("http") != -1) 
            {
                iTransport = 0;
            }


            else if (l_strTransport.IndexOf("sms") != -1 && l_strTransport.IndexOf("email") != -1)                
            {
                iTransport = 1;
            }
            else if (l_strTransport == "http") 
            {
                iTransport = 2;
            }
            else if (l_strTransport == "email")                                             
            {
                iTransport = 3;
            }
            else if (l_strTransport == "sms")
            {
                iTransport = 4;
            }
            else if (l_strTransport.IndexOf("tcp") != -1 && l_strTransport.IndexOf("sms") != -1)                 
            {
                iTransport = 6;
            }
            else if (l_strTransport == "tcp")
            {
                iTransport = 7;
            }
            else if (l_strTransport.IndexOf("udp") != -1 && l_strTransport.IndexOf("sms") != -1)               
            {
                iTransport = 8;
            }
            else if (l_strTransport == "udp")
            {
                iTransport = 9;
            }
            
            // Text that matches no branch, such as "gprs" or an empty string, keeps the initial 0,
            // the same code as SMS plus HTTP.
            return iTransport;
        }

        protected override byte[] GetPrefix()
        {
            return m_arrPrefix;
        }

        protected override byte[] GetPostfix()
        {
            return m_arrPostfix;
        }

        protected override bool HasChecksum()
        {
            // Returning false tells the SentenceBuilder base that these sentences carry no
            // checksum.
            return false;
        }

        protected override Sentence CreateSentence(byte[] arrSentence)
        {
            return new SanavCtrlSentence(arrSentence);
        }
 
    }
}
