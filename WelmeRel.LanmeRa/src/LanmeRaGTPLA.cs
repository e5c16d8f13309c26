/*
 * Marks every GTPLA sentence with the status key "Low Battery", which contains a space. It then
 * parses a time stamp with 2, whatever the device.
 */
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
	public class LanmeRaGTPLA : LanmeRaBase
    {
        public LanmeRaGTPLA(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTPLA(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTPLA";
		}

        protected override void ParseSentence(Sentence sentence)
        {
            AddStatus("Low Battery", true);
            ParseTimeStamp(sentence, 2);
        }        
    }   
}
