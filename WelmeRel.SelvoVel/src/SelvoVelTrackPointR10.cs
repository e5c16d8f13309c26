using System;
using System.Globalization;
using System.Text;
using Privitix.Geo;
using Privitix.Message;
using WelmeRel.Online.Directory;

namespace WelmeRel.SelvoVel
{
    /// <summary>
    /// Report of an EvleTec R10, one comma separated line tagged R10 after the IMEI:
    /// <c>IMEI,R10,yyMMddHHmmss,A|V,ddmm.mmmmN|S,dddmm.mmmmE|W,speed kn,heading,HDOP,inputs,outputs,
    /// alarms,power V,backup V,AD1 V,AD2 V,GPS distance m,iButton</c>
    /// Inputs, outputs and alarms are hex bit masks, lowest bit first in the order of the R10
    /// device definition fields (DIG1..DIG3, IN1..IN4; OUT1..OUT7; PowerOK, Collision, SleepMode,
    /// Online, InputVoltageAlarm, SpeedLimit, GpsFailure). Fields after the alarms may be empty.
    /// </summary>
    public class SelvoVelTrackPointR10 : SelvoVelTrackPoint
    {
        /// <summary>
        /// Compared exactly, and case-sensitively, with the second field.
        /// </summary>
        private const string TAG = "R10";

        /// <summary>
        /// The position in each array is the bit number. Moving a name changes which bit it reads.
        /// </summary>
        private static readonly string[] m_arrInputNames = new string[] { "DIG1", "DIG2", "DIG3", "IN1", "IN2", "IN3", "IN4" };
        private static readonly string[] m_arrOutputNames = new string[] { "OUT1", "OUT2", "OUT3", "OUT4", "OUT5", "OUT6", "OUT7" };
        private static readonly string[] m_arrAlarmNames = new string[] { "PowerOK", "Collision", "SleepMode", "Online", "InputVoltageAlarm", "SpeedLimit", "GpsFailure" };
        /// <summary>
        /// Names for fields 12 to 16, in order: entry i reads field 12 + i.
        /// </summary>
        private static readonly string[] m_arrValueNames = new string[] { "PowerSupply", "BackupBattery", "AD1", "AD2", "GpsDistance" };

        /// <summary>
        /// True when the line carries the R10 tag after the IMEI.
        /// </summary>
        public static bool IsR10(byte[] arrData)
        {
            if (arrData == null)
                return false;
            string[] arrParts = Encoding.ASCII.GetString(arrData).Split(',');
            // The whole buffer is read as ASCII, and more than two fields are needed.
            return arrParts.Length > 2 && arrParts[1] == TAG;
        }

        public SelvoVelTrackPointR10(string strData)
            : base(strData)
        {
            try
            {
                // Trailing CR/LF are removed so that the last field, such as iButton, does not
                // carry them.
                m_Parse(strData.TrimEnd('\r', '\n').Split(','));
            }
            catch (Exception ex)
            {
                // Any parse error is rethrown with the packet text.
                throw new SelvoVelInvalidTrackPointException(ex.Message + " Packet: " + strData, ex);
            }
        }

        public SelvoVelTrackPointR10(byte[] arrData)
            : this(Encoding.ASCII.GetString(arrData))
        {
        }

        private void m_Parse(string[] arrParts)
        {
            // The fields through the alarms are required. The fields after them are optional.
            if (arrParts.Length < 12 || arrParts[1] != TAG)
                throw new FormatException("No R10 report");

            IMEI? imei;
            // The IMEI is set only when it parses. Otherwise the line is parsed without one.
            if (WelmeRel.Online.Directory.IMEI.TryParse(arrParts[0], out imei))
            {
                SetIMEI(arrParts[0]);
            }

            DateTime dtUTC = EvleTecRX8Parser.ParseDateTime(arrParts[2]);
            // Any value other than "A" marks the fix invalid.
            bool bValid = (arrParts[3] == "A");
            double dLat = EvleTecRX8Parser.ParseCoordinate(arrParts[4]);
            double dLon = EvleTecRX8Parser.ParseCoordinate(arrParts[5]);
            double dSpeed = Privitix.Nmea.Parser.ParseNmeaDouble(arrParts[6]);
            double dHeading = Privitix.Nmea.Parser.ParseNmeaDouble(arrParts[7]);

            double dHdop;
            // An empty or unparsable HDOP adds no status.
            if (double.TryParse(arrParts[8], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dHdop))
            {
                AddStatus("HDOP", dHdop);
            }

            m_AddFlags(arrParts[9], m_arrInputNames);
            m_AddFlags(arrParts[10], m_arrOutputNames);
            m_AddFlags(arrParts[11], m_arrAlarmNames);

            for (int i = 0; i < m_arrValueNames.Length; i++)
            {
                double dValue;
                if (arrParts.Length > 12 + i && double.TryParse(arrParts[12 + i], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dValue))
                {
                    AddStatus(m_arrValueNames[i], dValue);
                }
            }
            if (arrParts.Length > 17 && arrParts[17].Length > 0)
            {
                AddStatus("IButton", arrParts[17]);
            }

            // Position takes longitude first.
            SetTrackPoint(new Position(dLon, dLat), new Velocity(dSpeed, dHeading, SpeedUnits.Knots), dtUTC, bValid);
        }

        private void m_AddFlags(string strHex, string[] arrNames)
        {
            // Empty or non-hex text throws here and is wrapped by the constructor. For example,
            // "5" sets DIG1 and DIG3. Bits above the last name are ignored.
            int iMask = int.Parse(strHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            for (int i = 0; i < arrNames.Length; i++)
            {
                // Every name gets a status, false included.
                AddStatus(arrNames[i], (iMask & (1 << i)) != 0);
            }
        }
    }
}
