/*
 * Turns a plain-text message that mentions low power into a SanavReport carrying a LowBattery
 * signal. It returns null for anything else, so SanavProtocol falls back to its report parser.
 */
using System;
using Privitix.Geo;
using Privitix.Message;
using Privitix.Nmea;

namespace WelmeRel.Sanav
{
    public class SanavHumanReadableParser
    {
        public static SanavReport ParseMessage(ProviderMessage msg)
        {
            var report = default(SanavReport);

            try
            {
                string signal = null;
                // Matching ignores case; a null message, or text with neither phrase, leaves
                // signal null and the method returns null.
                switch (msg?.Message)
                {
                    case null: break;

                        case string s1 when s1.IndexOf("Power low", StringComparison.InvariantCultureIgnoreCase) != -1:
		                    signal = "LowBattery";
		                    break;

                        case string s2 when s2.IndexOf("Power too low", StringComparison.InvariantCultureIgnoreCase) != -1:
		                    signal = "LowBattery";
		                    break;
            
                }

                if (signal != null)
                {
                    var timestamp = msg.TimestampClient;
                    // A missing client time, DateTime.MinValue, is replaced by the current UTC
                    // time.
                    if (timestamp == DateTime.MinValue)
                        timestamp = DateTime.UtcNow;

                    // The signal name sits at index 1 after an empty first element.
                    string[] ls = { "", signal };

                    report = new SanavReport(null, new Privitix.Nmea.RMC(new Position(0, 0), null, timestamp, false), ls);
                }

            }

            catch (Exception) { }

            return report;
        }
    }
}
