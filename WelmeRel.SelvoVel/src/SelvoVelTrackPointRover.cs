using System;
using System.Globalization;
using System.Text;
using Privitix.Message;
using WelmeRel.Online.Directory;

namespace WelmeRel.SelvoVel
{
    /// <summary>
    /// Real-time report of an EvleTec R9 / R9 Pro: the IMEI, one position in the 31 character
    /// Rover9 form of the history records, then the status.
    /// <c>IMEI,position,status[,analog[,odometer tick[,GPS distance[,iButton[,temperature]]]]]</c>
    /// The status is six hex digits, 24 flags high bit first in the order of the R9 device
    /// definition fields. Anything else throws SelvoVelInvalidTrackPointException, so the parser
    /// goes on to the history and confirm records.
    /// </summary>
    public class SelvoVelTrackPointRover : SelvoVelTrackPointHistory
    {
        /// <summary>
        /// Status flags, from the highest bit of the six hex digits down.
        /// </summary>
        private static readonly string[] m_arrStatusNames = new string[] {
            "ExternalAlarmActivated", "PanicSwitchEnabled", "AlarmOutputActivated", "ExternalPowerFailure",
            "GpsFailure", "PowerOutOfBounds", "GeoFencingEnabled", "LeftGeoFence",
            "Control1OutActive", "Control2OutActive", "Control1InActive", "Control2InActive",
            "Control3InActive", "Control4InActive", "AuxInput1", "AuxInput2",
            "SpeedLimit", "SleepMode", "Online" };

        public SelvoVelTrackPointRover(string strPacket)
            : this(m_Split(strPacket), strPacket)
        {
        }

        public SelvoVelTrackPointRover(byte[] arrPacket)
            : this(Encoding.ASCII.GetString(arrPacket))
        {
        }

        public SelvoVelTrackPointRover(byte[] arrPacket, MSISDN msisdn)
            : this(arrPacket)
        {
            SetMSISDN(msisdn);
        }

        private SelvoVelTrackPointRover(string[] arrParts, string strPacket)
            : base(arrParts[1])
        {
            SetOriginalMessage(strPacket);
            IMEI? imei;
            if (WelmeRel.Online.Directory.IMEI.TryParse(arrParts[0], out imei))
            {
                SetIMEI(arrParts[0]);
            }
            try
            {
                int iStatus = int.Parse(arrParts[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                for (int i = 0; i < m_arrStatusNames.Length; i++)
                {
                    AddStatus(m_arrStatusNames[i], (iStatus & (0x800000 >> i)) != 0);
                }
                m_AddDouble(arrParts, 3, "AnalogValue");
                m_AddDouble(arrParts, 4, "OdometerTick");
                m_AddDouble(arrParts, 5, "GpsDistance");
                if (arrParts.Length > 6 && arrParts[6].Length > 0)
                {
                    AddStatus("IButton", arrParts[6]);
                }
                m_AddDouble(arrParts, 7, "DS18S20_Temp");
            }
            catch (Exception ex)
            {
                throw new SelvoVelInvalidTrackPointException(ex.Message + " Packet: " + strPacket, ex);
            }
        }

        /// <summary>
        /// Splits the line and checks its frame: the IMEI digits, a 31 character position and six hex
        /// status digits.
        /// </summary>
        private static string[] m_Split(string strPacket)
        {
            string[] arrParts = strPacket.TrimEnd('\r', '\n').Split(',');
            if (arrParts.Length < 3 || arrParts[0].Length == 0 || !m_IsDigits(arrParts[0])
                || arrParts[1].Length != 31 || arrParts[2].Length != 6)
            {
                throw new SelvoVelInvalidTrackPointException("No real-time track: " + strPacket);
            }
            return arrParts;
        }

        private static bool m_IsDigits(string strValue)
        {
            foreach (char c in strValue)
            {
                if (!char.IsDigit(c))
                    return false;
            }
            return true;
        }

        private void m_AddDouble(string[] arrParts, int iIndex, string strName)
        {
            if (arrParts.Length > iIndex && arrParts[iIndex].Length > 0)
            {
                AddStatus(strName, double.Parse(arrParts[iIndex], NumberStyles.Float, NumberFormatInfo.InvariantInfo));
            }
        }
    }
}
