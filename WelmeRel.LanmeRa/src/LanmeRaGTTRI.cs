/*
 * Handles GTTRI sentences by passing the whole sentence to ParseGTTrackPoint, with no device or
 * version check and no status values.
 */
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaGTTRI : LanmeRaBase
    {
        public LanmeRaGTTRI(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTTRI(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTTRI";
		}

        protected override void ParseSentence(Sentence sentence)
        {
            ParseGTTrackPoint(sentence);
        }        
    }   
}
