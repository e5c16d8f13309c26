/*
 * A script stopwatch that measures time between track points rather than on the wall clock. start
 * stores the current track point's UTC time as text in the expression's custom state, under a key
 * made from a fixed prefix and the namespace. stop parses that text back and subtracts it from the
 * current track point's time. Test runs store nothing and always report zero.
 */
using System;
using Privitix.Geo;
using WelmeRel.Online.Event;

namespace WelmeRel.Online.Scripting
{
	[EditorDescription("Stopwatch exposable")]
    public class StopwatchExposable : Exposable
    {
        private ScriptExpression m_scriptExpression = null;
        private TrackPoint m_trackPoint = null;
        private bool m_bIsTestRun = false;


        /// <summary>
        /// Combined as prefix + "_" + namespace. For example, namespace "lap" gives the key
        /// "GGS_stopwatch_lap".
        /// </summary>
        public static readonly string STATE_NAMESPACE = "GGS_stopwatch";

        public StopwatchExposable(ScriptExpression se, TrackPoint tp, bool bIsTestRun)
        {
            m_scriptExpression = se;
            m_trackPoint = tp;
            m_bIsTestRun = bIsTestRun;
        }

        [EditorDescription("Starts/Resets the stopwatch with the specified namespace.")]
        public void start(string strNamespace)
        {
            if (m_bIsTestRun)
            {
                // Do nothing
                return;
            }

            DateTime dt = m_trackPoint.UTC;

            // The default DateTime.ToString uses the current culture and drops fractions of a
            // second. Elapsed times are therefore whole seconds apart from the current time's
            // fraction.
            m_scriptExpression.UpdateCustomState(dt.ToString(), STATE_NAMESPACE + "_" + strNamespace);
        }

        [EditorDescription("Returns the current time span for the stopwatch with the specified namespace.", "Returns the current time span for the stopwatch with the specified namespace.\r\n", typeof(TimeSpanExposable)/*returntypes*/)]
        public TimeSpanExposable stop(string strNamespace)
        {
            if (m_bIsTestRun)
            {
                return new TimeSpanExposable(new TimeSpan(0));
            }

            // stop does not clear the stored start, so calling stop again measures from the same
            // start.
            string strStartedDateTime = m_scriptExpression.GetCustomState(STATE_NAMESPACE + "_" + strNamespace);

            DateTime dtNow = m_trackPoint.UTC;
            DateTime dtStart;
            // A missing start, or text that cannot be parsed in the current culture, gives zero
            // instead of throwing.
            if (strStartedDateTime == null || DateTime.TryParse(strStartedDateTime, out dtStart) == false)
                return new TimeSpanExposable(TimeSpan.Zero);

            // The result is negative if the current track point is earlier than the stored start.
            return new TimeSpanExposable(dtNow - dtStart);

        }


        [HiddenFromEditor]
        public override string toJSON()
        {
            // The json object itself cannot be serialized to JSON
            return null;
        }
    }
}
