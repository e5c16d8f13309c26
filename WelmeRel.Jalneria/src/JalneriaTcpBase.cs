using System;
using System.Collections.Generic;
using System.Text;
using Privitix.Nmea;
using Privitix.Message;
using Privitix.Geo;
using System.Globalization;

namespace WelmeRel.Jalneria
{
    public abstract class JalneriaTcpBase : NmeaBase
    {
        TrackPoint m_tp = null;
        Dictionary<string, object> m_dicStatus = null;

        protected JalneriaTcpBase(JalneriaTcpSentence sen)
            : base(sen) { }
        protected JalneriaTcpBase() { }

        public string ID
        {
            get { return (ToSentence() as JalneriaTcpSentence).ID; }
        }

        public TrackPoint TrackPoint
        {
            get { return m_tp; }
        }
        protected void SetTrackPoint(TrackPoint tp)
        {
            m_tp = tp;
        }

        public Dictionary<string, object> Status
        {
            get { return m_dicStatus; }
        }
        /// <summary>
        /// Status is created lazily, so it stays null until something is added.
        /// </summary>
        protected void AddStatus(string strName, object oValue)
        {
            if (m_dicStatus == null)
            {
                m_dicStatus = new Dictionary<string, object>();
            }
            m_dicStatus[strName] = oValue;
        }
        

        /// <summary>
        /// Payload fields by '|': 0 RMC body, 1 HDOP, 2 altitude, 3 I/O, 4 ADC values, 6 GSM
        /// signal, 7 odometer, 9 extra. Missing fields are skipped.
        /// </summary>
        protected void ParseRMC(byte[] arrData, int iStart, int iLength)
        {
            string strData = Encoding.ASCII.GetString(arrData, iStart, iLength);

            AddStatus("LowBattery", false); //Always reset...
            AddStatus("SOS", false); //Always reset...

            //Defaults to pass as OutsideRange
            DateTime dtUTC = DateTime.UtcNow;
            bool bIsValid = false;
            double dLat = 0;
            double dLong = 0;
            double dSpeed = 0;
            double dHeading = 0;
            //Altitude
            double dAlt = 0;
            
            string[] arrData2 = strData.Split('|');
            string strField0 = arrData2[0].Trim();
            bool bShouldIgnoreSentence = false;
            //If there is a non ASCII readable character in data it might be whole sentence due to an binary value, hence we should ignore GPS data
            for (int i = 0; i < iLength; ++i)
            {
                byte bData = arrData[iStart + i];
                if (bData == (byte)'|')
                    break; //We don't want to check contents after this part
                if ((bData >= '0' && bData <= '9') || //Numbers
                    bData == ',' || bData == '.' || bData == '*' || //specials
                    (bData >= 'A' && bData <= 'Z')) //Letters
                {
                }
                else
                {
                    bShouldIgnoreSentence = true;
                    break;
                }
            }
            if (strField0 != "" && strData.IndexOf("$GPVTG") == -1 && 
                            !bShouldIgnoreSentence)
            {
                //Parse RMC instead, lat,long etc...
                string[] arrField = strField0.Split(',');

                string strSentence = arrField[8];
                // A four-digit date gets the current year's last two digits appended so the NMEA
                // date parser gets six digits.
                if (strSentence.Length == 4)
                    strSentence = strSentence + DateTime.UtcNow.Year.ToString().Substring(2, 2);

                dtUTC = Parser.ParseNmeaDateTime(strSentence, arrField[0]);

                bIsValid = arrField[1] == "A";
                dLat = Parser.ParseNmeaCoordinate(arrField[2], arrField[3]);
                dLong = Parser.ParseNmeaCoordinate(arrField[4], arrField[5]);
                dSpeed = Parser.ParseNmeaDouble(arrField[6]);
                dHeading = Parser.ParseNmeaDouble(arrField[7]);
                
                //It may be that the GPS does not have a valid time yet
                if (dtUTC < new DateTime(2007, 1, 1))
                {
                    dtUTC = DateTime.MinValue;
                    bIsValid = false;
                }
                
                //Old firmware has altitude in 2nd field
                if (arrData2.Length >= 3)
                {
                    double.TryParse(arrData2[2], 
                        NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dAlt);
                }
            }
            if (arrData2.Length >= 2)
            {
                double dHDOP = 0.0;
                if (double.TryParse(arrData2[1],
                    NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dHDOP))
                {
                    AddStatus("HDOP", dHDOP);
                }
            }
            if (arrData2.Length >= 4)
            {
                try
                {
                    int iIOs = 0;
                    bool bIsOk = false;
                    bool bAssumeInput1to5 = true;
                    // A two-character field is read as two raw bytes, high byte first, and then
                    // only the Input and Out bits are set. Otherwise the field is hex text and SOS
                    // and buttons also follow the input bits.
                    if (arrData2[3].Length == 2)
                    {
                        //SOS INPUT1 dktrBdfa|01-02
                        //OUT  INPUT1 a0897456
                        byte[] arrValue = Encoding.ASCII.GetBytes(arrData2[3]);
                        iIOs = (arrValue[0] << 8) + arrValue[1];
                        bIsOk = true;
                        bAssumeInput1to5 = false;
                    }
                    else if (int.TryParse(arrData2[3], 
                        NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iIOs))
                    {
                        bIsOk = true;
                    }
                    if (bIsOk)
                    {
                        if (bAssumeInput1to5) //Only safe to asusme this state if we know it is direct digital I/Os and not TCP
                        {
                            //Default to no SOS and no Buttons
                            AddStatus("SOS", (iIOs & 0x100) != 0); //IO1
                            AddStatus("ButtonB", (iIOs & 0x200) != 0); //IO2
                            AddStatus("ButtonC", (iIOs & 0x400) != 0); //IO3
                        }
                        //Overriding the above, leave the Input always set, dunno about IO, but dont want to override statusus
                        AddStatus("Input1", (iIOs & 0x100) != 0); //IO1
                        AddStatus("Input2", (iIOs & 0x200) != 0); //IO2
                        AddStatus("Input3", (iIOs & 0x400) != 0); //IO3
                        //Let Input4 and Input5 be the remaining bits
                        AddStatus("Input4", (iIOs & 0x800) != 0); //IO4
                        AddStatus("Input5", (iIOs & 0x1000) != 0); //IO5
                        //And Ouput1-5
                        AddStatus("Out1", (iIOs & 0x001) != 0); //OUT1
                        AddStatus("Out2", (iIOs & 0x002) != 0); //OUT2
                        AddStatus("Out3", (iIOs & 0x004) != 0); //OUT3
                        AddStatus("Out4", (iIOs & 0x008) != 0); //OUT4
                        AddStatus("Out5", (iIOs & 0x010) != 0); //OUT5
                    }
                }
                catch (Exception exc)
                {
                    //int.Parse of one of the bits failed...
                }
            }
            if (arrData2.Length >= 5)
            {
                string[] arrStatusBytes = arrData2[4].Split(',');
                for (int i = 0; i < arrStatusBytes.Length;++i)
                {                    
                    int iStatus = 0;
                    bool bIsOk = false;
                    // Like the I/O field, a two-character value is two raw bytes, otherwise hex
                    // text.
                    if (arrStatusBytes[i].Length == 2)
                    {
                        //Volts ADC 0217,0016,0319
                        byte[] arrValue = Encoding.ASCII.GetBytes(arrStatusBytes[i]);
                        iStatus = (arrValue[0] << 8) + arrValue[1];
                        bIsOk = true;
                    }
                    else if (int.TryParse(arrStatusBytes[i], 
                        NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iStatus))
                    {
                        bIsOk = true;
                    }
                    if (bIsOk)
                    {
                        double d = iStatus;
                        //Heuristics when it is VCC-backup(if device has three ADC values)
                        if (arrStatusBytes.Length > 2)
                        {
                            //This is factory test data, so we need to correct this
                            AddStatus(string.Format("AD{0}", i + 1), Math.Round(d * 4.6 * 11 / 4096, 2));
                        }
                        else
                        {
                            //This is correct, as per customer data
                            AddStatus(string.Format("AD{0}", i + 1), Math.Round(d * 6 / 1024, 2));
                        }
                    }
                }
            }
            if (arrData2.Length >= 7)
            {
                int iStatus = 0;
                if (int.TryParse(arrData2[6],
                    NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iStatus))
                {
                    AddStatus("GsmSignal", (double)iStatus);
                }
            }
            if (arrData2.Length >= 8)
            {
                uint uiOdometer = 0;
                if (uint.TryParse(arrData2[7],
                    NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out uiOdometer))
                {
                    AddStatus("OdometerAcc", (double)uiOdometer);
                }
            }
            if (arrData2.Length >= 10)
            {
                double dD1 = 0.0;
                if (double.TryParse(arrData2[9],
                    NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dD1))
                    AddStatus("ExtraField1", dD1);
            }
            // Speed in the RMC record is in knots, unlike the SMS reports.
            SetTrackPoint(new TrackPoint(new Position(dLong, dLat, dAlt), new Velocity(dSpeed, dHeading, SpeedUnits.Knots), dtUTC, bIsValid));
        }

        public override string ToString()
        {
            return ToSentence().ToString();
        }


    }
}
