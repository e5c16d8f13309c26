/*
 * Handles GTMSA sentences by passing the whole sentence to ParseGTTrackPoint, with no device or
 * version check and no status values.
 */
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaGTMSA : LanmeRaBase
    {
        public LanmeRaGTMSA(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTMSA(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTMSA";
		}

        protected override void ParseSentence(Sentence sentence)
        {
            ParseGTTrackPoint(sentence);
        }        
    }   
}
