/*
 * Holds one serializable event argument, made up of an event ID, variable name, display value, SI
 * value and argument ID, all set only by the constructor; a default instance has null strings and
 * zero IDs. ToLocalizedString prefixes the variable name and chooses between the localized SI
 * value and the display value.
 */
using System;
using System.Globalization;
using Privitix.Localization;
using Privitix.Serialization;

namespace WelmeRel.Online.Event
{
    [Serialize()]
    public struct EventArgument
    {
        private long m_lngEventID;
        private string m_variable;
        private string m_value;
        private string m_siValue;
        private int m_iArgumentID;

        public EventArgument(long lngEventID, string variable, string value, string siValue, int iArgumentID)
        {
            m_lngEventID = lngEventID;
            m_variable = variable;
            m_value = value;
            m_siValue = siValue;
            m_iArgumentID = iArgumentID;
        }

        [Serialize("eventId")]
        public long EventID
        {
            get { return m_lngEventID; }
        }

        [Serialize()]
        public string Variable
        {
            get { return m_variable; }
        }

        [Serialize()]
        public string Value
        {
            get { return m_value; }
        }

        [Serialize("siValue")]
        public string SIValue
        {
            get { return m_siValue; }
        }

        [Obsolete("Kept for backward compatibility")]
        public string Description
        {
            // This always returns an empty string, since no description is stored.
            get { return String.Empty; }
        }

        public int ArgumentID
        {
            get { return m_iArgumentID; }
        }

        /// <summary>
        /// "Variable: value"; a numeric SI value is localized (units converted by the variable's
        /// measure key), any other keeps the display value.
        /// </summary>
        public string ToLocalizedString(Locale locale)
        {
            // SI values are parsed with invariant culture and NumberStyles.Float, so "12.5" is
            // localized. "1,200", "abc" or null fail to parse and fall back to the display value.
            double dValue;
            return m_variable + ": " + (double.TryParse(m_siValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue) ? locale.LocalizeValue(m_variable, m_siValue, typeof(double)) : m_value);
        }
    }
}
