/*
 * Builds a "_SetTrackRecorder" command with the user ID as its parameter, followed by one FRVAL
 * sentence per NewSetting call in call order. The public constants are setting names for callers
 * to pass to NewSetting.
 */
namespace Privitix.Nmea.Command
{
    public class SetTrackRecorderCmdBuilder : FRCMD {
        public const string TimeFilter = "TimeFilter";
        public const string DistanceFilter = "DistanceFilter";
        public const string DirectionFilter = "DirectionFilter";
        public const string DirectionThreshold = "DirectionThreshold";
        public const string SpeedFilter = "SpeedFilter";
        public const string RestartTime = "RestartTime";
        public const string RestartDistance = "RestartDistance";
        public const string RestartInterval = "RestartInterval";
        public const string RestartIntervalOffset = "RestartIntervalOffset";
        public const string SmsTimeFilter = "SmsTimeFilter";
        public const string Motion = "Motion";
        
		public SetTrackRecorderCmdBuilder(int iUserID) : base(null, "_SetTrackRecorder") {
            // User id
            AddParameter(iUserID);
		}

        /// <summary>
        /// The value is formatted with FRVAL.ToField using 2 decimals. Calling this twice with the
        /// same name adds two sentences, not a replacement.
        /// </summary>
        public void NewSetting(string strName, double dblValue) {
            AddSentence(new FRVAL(strName, FRVAL.ToField(dblValue, 2)));
        }
    }
}
