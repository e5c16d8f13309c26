/*
 * Sets PowerOn to true and records a time stamp without a position. The GL500 test comes first, so
 * its argument 5 wins over the generic IsGL value of 4, and all other sentences use 2.
 */
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaGTPNA : LanmeRaBase
    {
        public LanmeRaGTPNA(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTPNA(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTPNA";
		}

        protected override void ParseSentence(Sentence sentence)
        {
			LanmeRaSentence sensorSen = sentence as LanmeRaSentence;
            AddStatus("PowerOn", true);

            // This field for GL500 is for UTC time
            if (sensorSen.IsDeviceGL500)
                ParseTimeStamp(sentence, 5);
            else if (sensorSen.IsGL)
                ParseTimeStamp(sentence, 4);
            else
                ParseTimeStamp(sentence, 2);
        }        
    }   
}
