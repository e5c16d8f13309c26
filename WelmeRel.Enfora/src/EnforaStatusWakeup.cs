/*
 * Recognizes and decodes Enfora wakeup status messages. IsWakeup checks only the header, so a
 * caller can choose this type before building it. Parse adds to the base header decoding by
 * reading space-separated ASCII text for the modem ID and a DriverID status.
 */
namespace WelmeRel.Enfora
{
	using System;
	using System.Text;

	using Privitix.Nmea;
	using Privitix.Serialization;
	using Privitix.Collections;
	using Privitix.Geo;
    using Privitix.Reflection;
    using WelmeRel.Online;
    using WelmeRel.Online.Directory;


    public class EnforaStatusWakeup : EnforaStatus
    {
        public EnforaStatusWakeup(byte[] arrData)
            : base(arrData)
        { }

        public static bool IsWakeup(byte[] arrData)
        {
            bool bRet = false;

            // Null input, or input of three bytes or fewer, returns false; otherwise the two-byte
            // API number at offset 0 and the command byte at index 2 are read.
            if (arrData != null && arrData.Length > 3)
            {
                ApiNumber api = (ApiNumber)EnforaParser.ParseInt16(arrData, 0);
                CommandType commandType = (CommandType)arrData[2];

                // A status command with API value 0x0A marks a wakeup; WriteAck and StatusWakeup
                // share that value.
                if ((commandType == CommandType.CommandStatus && api == ApiNumber.WriteAck))
                {
                    bRet = true;
                }
            }

            return bRet;
        }

        protected override void Parse(byte[] arrData)
        {
            try
            {
                base.Parse(arrData);
                string strMessage;
                // Text starts at byte 15; shorter input makes the count negative, and that error
                // ends up wrapped in the FormatException below.
                strMessage = Encoding.ASCII.GetString(arrData, 15, arrData.Length - 15);

                // 16-1-100000000_systemdate_20090526150511<TNL>0<TNL>0<TNL>0<TNL><TNL><TNL>IC=2394789;RF=-81;MNC=5;MCC=240;LAC=1300;CID=140a<TNL>vdash
                string[] strArray = strMessage.Split(' ');
                // i counts only non-empty tokens, so repeated spaces don't shift fields: "ID1  42
                // x" gives modem ID ID1 and DriverID 42, and x is ignored.
                int i = 0;
                foreach (string s in strArray)
                {
                    if (s != string.Empty)
                    {
                        // Try parse on ModemID
                        if (i == 0)
                            SetModemID(s); // ModemID

                        // Try parse DriverID
                        if (i == 1)
                            AddStatus("DriverID", s);

                        ++i;
                    }
                }
                if (TrackPoint == null)
                {
                    // Empty trackpoint
                    SetTrackPoint(new TrackPoint(new Position(0, 0), null, DateTime.MinValue, false));
                }

            }
            catch (FormatException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new FormatException("Could not parse Wakup message", ex);
            }
        }

        public override string ToString()
        {
            return string.Format("Wakeup: {0}", ModemID);
        }
    }
}
