/*
 * Serializable timer click script data that keeps the start moment as localized date and time
 * strings and splits the repeat interval in minutes into days, hours and minutes.
 */
using System;
using Privitix.Serialization;

namespace WelmeRel.Online.Scripting
{
    [Privitix.Serialization.Serialize]
    public class TimerClickScriptBag : ClickScriptBag
    {
        string _strTimerDate;
        string _strTimerTimeOfDay;
        int _iIntervalMin;

        public TimerClickScriptBag(int iID, string strBOType, int iApplicationID, string strName, string strScript, bool bDisabled,  int iRunAsUserID, int iScriptAppID, string strEditorContext, DateTime dtStart, int iOffsetMin)
            : base(iID, strBOType, iApplicationID, strName, strScript, bDisabled, iScriptAppID, new int[0], strEditorContext)
        {
            // Interval in minutes, from which the three properties below are derived.
            _iIntervalMin = iOffsetMin;
            // The strings are built once, using the locale and time zone of the session that
            // constructs the bag.
            var objLocale = Privitix.Directory.Session.CurrentSession.Locale;                 

            DateTime objLocalTime = objLocale.TimeZone.ToLocalTime( dtStart );
            _strTimerTimeOfDay = objLocale.LocalizeDateTime( "SHORT_TIME", objLocalTime );
            _strTimerDate = objLocale.LocalizeDateTime( "SHORT_DATE", objLocalTime );
        }

        [Privitix.Serialization.Serialize]
        public string TimerDate
        {
            get
            {
                return _strTimerDate;
            }
        }

        [Privitix.Serialization.Serialize]
        public string TimerTimeOfDay
        {
            get
            {
                return _strTimerTimeOfDay;
            }
        }

        [Privitix.Serialization.Serialize]
        public int TimerDay
        {
            get
            {
                // Whole days, 1440 minutes each. Example: 1565 minutes gives 1 day.
                return _iIntervalMin / ( 60 * 24 );
            }
        }

        [Privitix.Serialization.Serialize]
        public int TimerHour
        {
            get
            {
                // Hours left after whole days. Example: 1565 minus 1440 leaves 125 minutes, which
                // is 2 hours.
                return ( _iIntervalMin % ( 60 * 24 ) ) / 60;
            }
        }

        [Privitix.Serialization.Serialize]
        public int TimerMinute
        {
            get
            {
                // Minutes left after whole hours. Example: 1565 gives 5.
                return _iIntervalMin % 60;
            }
        }
    }
}
