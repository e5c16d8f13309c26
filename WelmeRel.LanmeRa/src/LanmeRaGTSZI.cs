/*
 * Handles GTSZI sentences by passing the whole sentence to ParseGTTrackPoint, with no device or
 * version check and no status values.
 */
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaGTSZI : LanmeRaBase
    {
        public LanmeRaGTSZI(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTSZI(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTSZI";
		}

        protected override void ParseSentence(Sentence sentence)
        {
            ParseGTTrackPoint(sentence);
        }        
    }   
}
