/*
 * Sets PowerOff to true for every GTPFA sentence and records only a time stamp, with no position.
 * ParseTimeStamp is called with 4 when IsGL holds and with 2 otherwise.
 */
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    /// <summary>
    /// Power failure spotted.
    /// </summary>
	public class LanmeRaGTPFA : LanmeRaBase
    {
        public LanmeRaGTPFA(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTPFA(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTPFA";
		}

        protected override void ParseSentence(Sentence sentence)
        {
            LanmeRaSentence sensorSen = sentence as LanmeRaSentence;
            AddStatus("PowerOff", true);
            if (sensorSen.IsGL)
                ParseTimeStamp(sentence, 4);
            else
                ParseTimeStamp(sentence, 2);
        }
    }   
}
