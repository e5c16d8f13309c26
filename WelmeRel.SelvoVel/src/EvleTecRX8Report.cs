/*
 * Decodes the event field of an RX8 report's type-1 sentence into the shared Status dictionary.
 * The first eight hex digits become input, output and alert flags plus per-code event flags, and
 * the next two become a GSM state or battery level. This class is also used whenever the product
 * code does not mark an RV8 report.
 */
namespace WelmeRel.SelvoVel
{
    using System.Collections.Generic;
    using Privitix.Nmea;
    using Privitix.Geo;

    public class EvleTecRX8Report : EvleTecReport
    {
        public EvleTecRX8Report(List<Sentence> lstSen)
            : base(lstSen)
        {
        }

        protected override void ParseMessage1Events(Sentence sen)
        {
            int iValue = 0;
            // Only the first eight digits are parsed as an int. A leading digit of 8 or more gives
            // a negative value; widening it to long for the OUT2 test keeps bit 31 set.
            if (sen.GetField(8).Length>=8 && int.TryParse(sen.GetField(8).Substring(0, 8), System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out iValue))
            {
                // Digit 1 holds IN1, IN2, OUT1 and OUT2, digit 2 Roaming and digit 4 BatteryLow.
                // Digits 5 and 6 hold the acceleration, speed-limit, braking and G-force flags,
                // and digit 8 holds IN4.
                Status["IN1"] = ((iValue & 0x10000000) != 0);
                Status["IN2"] = ((iValue & 0x20000000) != 0);
                Status["IN4"] = ((iValue & 2) != 0);
                Status["OUT1"] = ((iValue & 0x40000000) != 0);
                Status["OUT2"] = ((iValue & 0x80000000L) != 0L);
                Status["Roaming"] = ((iValue & 0x02000000) != 0);
                Status["BatteryLow"] = ((iValue & 0x00010000) != 0);
                Status["SuddenAcceleration"] = ((iValue & 0x00001000) != 0);
                Status["SpeedLimitAlert"] = ((iValue & 0x00002000) != 0);
                Status["HarshBraking"] = ((iValue & 0x00000400) != 0);
                Status["GForce"] = ((iValue & 0x00000800) != 0);
                // Code n reads the four bits of digit n by shifting the masks right by 4(n-1);
                // Code2 uses 0x01000000 through 0x08000000. These flags share bits with the named
                // flags above, for example Code1Event1 with IN1.
                for (int iCode = 0; iCode < 8; iCode++)
                {
                    Status[string.Format("Code{0}Event1", iCode+1)] = ((iValue & (0x10000000>>(iCode<<2))) != 0); // Send SMS to Owner
                    Status[string.Format("Code{0}Event2", iCode + 1)] = ((iValue & (0x20000000 >> (iCode << 2))) != 0); // Call and SMS
                    Status[string.Format("Code{0}Event3", iCode + 1)] = ((iValue & (0x40000000 >> (iCode << 2))) != 0); // Call
                    Status[string.Format("Code{0}Event4", iCode + 1)] = ((iValue & (0x80000000 >> (iCode << 2))) != 0);// Silence Alert
                }
            }
            // Digits 9 and 10 are a separate status code, parsed as hex for the GSM tests and
            // matched as text for BatteryLevel. A code outside 02 to 04 and 20 to 2B sets all
            // three GSM flags false and leaves BatteryLevel unset.
            if (sen.GetField(8).Length>=10 && int.TryParse(sen.GetField(8).Substring(8, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out iValue))
            {
                Status["GsmLowSignal"] = (iValue == 2);
                Status["GsmNoSignal"] = (iValue == 3);
                Status["GsmNoNetworkService"] = (iValue == 4);
                switch(sen.GetField(8).Substring(8,2)){
                    case "20": Status["BatteryLevel"] = 0.0; break;
                    case "21": Status["BatteryLevel"] = 100.0; break;
                    case "22": Status["BatteryLevel"] = 90.0; break;
                    case "23": Status["BatteryLevel"] = 80.0; break;
                    case "24": Status["BatteryLevel"] = 70.0; break;
                    case "25": Status["BatteryLevel"] = 60.0; break;
                    case "26": Status["BatteryLevel"] = 50.0; break;
                    case "27": Status["BatteryLevel"] = 40.0; break;
                    case "28": Status["BatteryLevel"] = 30.0; break;
                    case "29": Status["BatteryLevel"] = 20.0; break;
                    case "2A": Status["BatteryLevel"] = 10.0; break;
                    case "2B": Status["BatteryLevel"] = 2.0; break;
                }
            }
        }
    }
}
