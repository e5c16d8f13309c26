/*
 * Handles GTEST sentences by passing the whole sentence to ParseGTTrackPoint, with no device or
 * version check and no status values.
 */
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaGTEST : LanmeRaBase
    {
        public LanmeRaGTEST(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTEST(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTEST";
		}

        protected override void ParseSentence(Sentence sentence)
        {
            ParseGTTrackPoint(sentence);
        }        
    }
}
