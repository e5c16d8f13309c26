/*
 * Reads a GTDIS sentence into a track point plus one digital-input status. Sentences that are not
 * IsVersion04 add nothing at all.
 */
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.LanmeRa
{
    public class LanmeRaGTDIS : LanmeRaBase
    {
        public LanmeRaGTDIS(LanmeRaSentence sSen) : base(sSen) { }
		public static bool IsGTDIS(LanmeRaSentence sSen)
		{
            return sSen != null && sSen.GetCommand(5) == "GTDIS";
		}

        protected override void  ParseSentence(Sentence sentence)
        {
            LanmeRaSentence sensorSen = sentence as LanmeRaSentence;

            if (sensorSen.IsVersion04)
            {
                ParseGLTrackPoint(sentence, 7);

                int? reportID = ParseReportID(sentence, 5);
                int? reportType = ParseReportType(sentence, 5);
                // Both the report ID and the report type must parse. For example, ID 2 with type 1
                // stores "DigitalInput2" = true, and any other type stores false.
                if (reportID != null && reportType != null)
                {
                    AddStatus("DigitalInput" + (int)reportID, (int)reportType == 1);
                }
            }            
        }        
    }

}
