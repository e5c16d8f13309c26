/*
 * Builds a _SetTrackRecorder command for one user. The constructor passes the command name to
 * FRCMD and adds the user ID as a parameter. Each NewSetting call then appends one named value
 * sentence to the command.
 */
using Privitix.Geo;

namespace Privitix.Nmea.Command
{
    public class SetTrackRecorderCmdBuilder : FRCMD
    {                                                              
        /// <summary>
        /// These are setting names to pass as strName to NewSetting. Each string equals its
        /// constant's name.
        /// </summary>
        public const string TimeFilter                  = "TimeFilter";
        public const string DistanceFilter              = "DistanceFilter";
        public const string DirectionFilter             = "DirectionFilter";
        public const string DirectionThreshold          = "DirectionThreshold";
        public const string SpeedFilter                 = "SpeedFilter";
        public const string RestartTime                 = "RestartTime";	
	    public const string RestartDistance            = "RestartDistance";		
	    public const string RestartInterval             = "RestartInterval";
        public const string RestartIntervalOffset       = "RestartIntervalOffset";
        public const string SmsTimeFilter               = "SmsTimeFilter";
        public const string Motion                      = "Motion";

        public SetTrackRecorderCmdBuilder( int iUserID )
            : base( null, "_SetTrackRecorder", 0 )
        {
            // The user ID is stored as a plain parameter, not as a named setting.
            AddParameter(iUserID);
        }

        public void NewSetting(string strName, double dblValue)
        {
            // Each setting becomes an FRVAL sentence, and FRVAL.ToField turns the double into its
            // field text with argument 2.
            AddSentence(new FRVAL(strName, FRVAL.ToField(dblValue, 2)));
        }
    }
}
