/*
 * Read-only script view of a TimeSpan. It returns the total days, hours, minutes, seconds and
 * milliseconds as fractional doubles, plus the standard string form. For example, 90 seconds gives
 * totalMinutes 1.5, totalSeconds 90, totalMilliseconds 90000 and the string "00:01:30".
 */
using System;

namespace WelmeRel.Online.Scripting
{
    [EditorDescription("Time span")]
    public class TimeSpanExposable : Exposable
    {
        private TimeSpan m_timeSpan;
        public TimeSpanExposable(TimeSpan ts)
        {
            m_timeSpan = ts;
        }

        [CustomEditorInputElement(EditorInputElement.None)]
        [EditorDescription("Returns the number of total days.")]
        public double totalDays
        {
            get {
                // Fractional. For example, 36 hours gives 1.5.
                return m_timeSpan.TotalDays;  }
        }

        [CustomEditorInputElement(EditorInputElement.None)]
        [EditorDescription("Returns the number of total hours.")]
        public double totalHours
        {
            get
            {
                return m_timeSpan.TotalHours;
            }
        }

        [CustomEditorInputElement(EditorInputElement.None)]
        [EditorDescription("Returns the number of total minutes.")]
        public double totalMinutes
        {
            get
            {
                return m_timeSpan.TotalMinutes;
            }
        }

        [CustomEditorInputElement(EditorInputElement.None)]
        [EditorDescription("Returns the number of total seconds.")]
        public double totalSeconds
        {
            get
            {
                return m_timeSpan.TotalSeconds;
            }
        }

        [CustomEditorInputElement(EditorInputElement.None)]
        [EditorDescription("Returns the number of total milliseconds.")]
        public double totalMilliseconds
        {
            get
            {
                return m_timeSpan.TotalMilliseconds;
            }
        }

        [HiddenFromEditor]
        public override string toJSON()
        {
            // Keeps the base serialization and only hides the member from the editor.
            return base.toJSON();
        }

        [EditorDescription("Returns the string representation of the time span.")]
        public override string ToString()
        {
            // Uses the TimeSpan constant format [-][d.]hh:mm:ss[.fffffff]. Days appear only when
            // the span is at least one day.
            return m_timeSpan.ToString();
        }

    }
}
