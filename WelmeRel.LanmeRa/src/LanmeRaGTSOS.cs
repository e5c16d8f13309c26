/*
 * Stores SOS as true before choosing a layout, whatever the device. IsGL sentences then use
 * ParseGLTrackPoint with 7, and all others use ParseGTTrackPoint.
 */
using System.Linq;
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    /// <summary>
    /// There's an SOS message from the device.
    /// </summary>
	public class LanmeRaGTSOS : LanmeRaBase
    {
        public LanmeRaGTSOS(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTSOS(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTSOS";
		}

        protected override void ParseSentence(Sentence sentence)
        {
            AddStatus("SOS", true);

			LanmeRaSentence sensorSen = sentence as LanmeRaSentence;
            if (sensorSen.IsGL)
                ParseGLTrackPoint(sentence, 7);
            else
                ParseGTTrackPoint(sentence);
        }        
    }   
}
