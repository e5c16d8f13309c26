/*
 * Decodes the event field of an RV8 report's type-1 sentence into named flags and a battery level
 * in the shared Status dictionary; EvleTecReport handles every other sentence type. The parser
 * calls IsRV8Report to decide, by product-code prefix, whether to build this class or the RX8 one.
 */
using System;

namespace WelmeRel.SelvoVel
{
    using System.Collections.Generic;
    using Privitix.Nmea;
    using Privitix.Geo;

    public class EvleTecRV8Report : EvleTecReport
    {
        /// <summary>
        /// Throws if the product code is null. An empty code does not match, so reports read before
        /// any header go to EvleTecRX8Report.
        /// </summary>
        public static bool IsRV8Report(string strProductCode)
        {
            return strProductCode.StartsWith("5401");
        }

        public EvleTecRV8Report(List<Sentence> lstSen)
            : base(lstSen)
        {
        }

        protected override void ParseMessage1Events(Sentence sen)
        {
            long lValue = 0;
            // Field 8 must have at least 10 hex digits and is read whole as a long. The masks
            // assume exactly 10 digits, each covering four bits, with the first digit covering
            // bits 36 to 39.
            if (sen.GetField(8).Length>=10 && long.TryParse(sen.GetField(8), System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out lValue))
            {
                // With a 10-digit field, digit 1 holds IN1, IN2, OUT1 and OUT2. Digit 2 holds
                // OnlineMode and Roaming, digit 3 HarshTurnLeft and digit 4 BatteryLow. Digits 5
                // and 6 hold the acceleration, speed-limit, braking and G-force flags.
                Status["IN1"] = (lValue & 0x1000000000L) != 0;
                Status["IN2"] = (lValue & 0x2000000000L) != 0;
                Status["OUT1"] = (lValue & 0x4000000000L) != 0;
                Status["OUT2"] = (lValue & 0x8000000000L) != 0;
                Status["OnlineMode"] = (lValue & 0x100000000L) != 0;
                Status["Roaming"] = (lValue & 0x200000000L) != 0;
                Status["HarshTurnLeft"] = (lValue & 0x80000000L) != 0;
                Status["BatteryLow"] = (lValue & 0x1000000L) != 0;
                Status["SuddenAcceleration"] = (lValue & 0x100000L) != 0;
                Status["SpeedLimitAlert"] = (lValue & 0x200000L) != 0;
                Status["HarshBraking"] = (lValue & 0x40000L) != 0;
                Status["GForce"] = (lValue & 0x80000L) != 0;
                // Digits 7 and 8 form one status code, read as text. Codes 02 to 04 set a GSM flag
                // and 20 to 2B set BatteryLevel; for example, 24 gives 70. Any other code leaves
                // BatteryLevel unset.
                string str = sen.GetField(8).Substring(6, 2);
                Status["GsmLowSignal"] = (str == "02");
                Status["GsmNoSignal"] = (str == "03");
                Status["GsmNoNetworkService"] = (str == "04");
                switch (str)
                {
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
                // Digit 9 holds OUT3 to OUT6, and the last digit holds IN3, IN4, IN5 and
                // HarshTurnRight.
                Status["OUT3"] = (lValue & 0x10L) != 0;
                Status["OUT4"] = (lValue & 0x20L) != 0;
                Status["OUT5"] = (lValue & 0x40L) != 0;
                Status["OUT6"] = (lValue & 0x80L) != 0;
                Status["IN3"] = (lValue & 0x1L) != 0;
                Status["IN4"] = (lValue & 0x2L) != 0;
                Status["IN5"] = (lValue & 0x4L) != 0;
                Status["HarshTurnRight"] = (lValue & 0x8L) != 0;
            }
        }
    }
}
