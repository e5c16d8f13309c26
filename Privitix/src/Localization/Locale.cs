/*
 * Formats values for display in one locale by combining four parts: a Language for text resources,
 * a MeasurementTable for unit conversion and format strings, a TimeZone for shifting UTC
 * date-times, and a CultureInfo for number and date patterns. Both full LocalizeValue overloads
 * pick a formatter from the declared value type, not from the value itself. When parsing, casting
 * or formatting throws, they fall back to unformatted text. Numbers whose key the table knows are
 * converted and printed with the measure's format and unit, keys containing TIME_SPAN are read as
 * seconds, and booleans become two looked-up words; an unhandled type yields null.
 */
using System;
using System.Globalization;
using NLog;

namespace Privitix.Localization
{
    public class Locale
    {
        #region fields
        /// <summary>
        /// The instance of Language
        /// </summary>
        private Language m_lngLanguage;
        /// <summary>
        /// The instance of measurement defined for the locale
        /// </summary>
        private MeasurementTable m_measurement;
        /// <summary>
        /// The instance of TimeZone defined for the locale
        /// </summary>
        private TimeZone m_TimeZone;
        /// <summary>
        /// The instance of IFormatProvider defined for the locale
        /// </summary>
        private CultureInfo m_cultureInfo;
        /// <summary>
        /// Our logger
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        #endregion
        
        #region properties

        /// <summary>
        /// Without an explicit culture, numbers and dates are formatted with the invariant culture.
        /// </summary>
        public Locale(Language language, MeasurementTable measurement, TimeZone timeZone)
            : this(language, measurement, timeZone, CultureInfo.InvariantCulture)
        { }
        #endregion
        /// <summary>
        /// Shared default options, used by the three-argument LocalizeValue for every call on this
        /// locale.
        /// </summary>
        private FormatOptions m_defaultFormatOption = new FormatOptions();

        /// <summary>
        /// Initializes a new instance of the Locale class.
        /// </summary>
        /// <param name="language">A instance of a language class</param>
        /// <param name="measurement">A instance of a MeasurementTable class</param>
        /// <param name="timeZone">A instance of a TimeZone class</param>
        /// <param name="cultureInfo">The INumberFormat instance</param>
        public Locale(Language language, MeasurementTable measurement, TimeZone timeZone, CultureInfo cultureInfo)
        {
            m_lngLanguage = language;
            m_measurement = measurement;
            m_TimeZone = timeZone;
            m_cultureInfo = cultureInfo;
        }       

        public string LocalizeValue(string strKey, string strValue, Type valueType)
        {
            // Because strValue is a string, this binds to the string-parsing overload below, not
            // the object one.
            return LocalizeValue(strKey, strValue, valueType, m_defaultFormatOption);
        }

        public string LocalizeValue(string strKey, object value, Type valueType, FormatOptions options)
        {
            string retVal = null;
            // Null keys become empty so the IndexOf call in FormatDouble has a string to search.
            strKey = strKey ?? string.Empty;
            try
            {
                // A null valueType, or a value whose boxed type does not fit the chosen branch,
                // throws here or in a cast, and the catch below returns value.ToString() instead.
                if (valueType.Equals(typeof(Boolean)))
                {
                    retVal = FormatBool((bool)value, strKey);
                }
                else if (valueType.Equals(typeof(Int32)) || valueType.Equals(typeof(Double)))
                {
                    // An Int32 is widened to double so both numeric types share one formatter; a
                    // boxed Int64, for example, fails both casts and ends in the catch.
                    retVal = FormatDouble(value is Int32 ? (Int32)value : (Double)value, strKey, options);
                }
                else if (valueType.Equals(typeof(DateTime)))
                {
                    retVal = FormatDateTime((DateTime)value);
                }
                else if (valueType.Equals(typeof(TimeSpan)))
                {
                    // A TimeSpan slot also accepts a number of seconds, e.g. 90 becomes 00:01:30.
                    if (value is Double || value is Int32)
                        retVal = FormatTimeSpan(TimeSpan.FromSeconds(value is Int32 ? (Int32)value : (double)value), strKey);
                    else
                        retVal = FormatTimeSpan((TimeSpan)value, strKey);
                }
                else if (valueType.Equals(typeof(string)))
                {
                    retVal = (string)value;    
                }
            }
            catch (Exception)
            {
                // With a null value the result stays null.
                if (value != null)
                {
                    retVal = value.ToString();
                }
            }
            return retVal;
        }

        public string LocalizeValue(string strKey, string strValue, Type valueType, FormatOptions options)
        {
            string retVal = null;
            try
            {
                // The key NOP passes the raw text through untouched, whatever the declared type.
                if(!string.IsNullOrEmpty(strKey) && strKey == "NOP")
                {
                    retVal = strValue;
                }       
                else if (valueType.Equals(typeof(Boolean)))
                {
                    // Boolean.Parse accepts True or False in any letter case and throws on
                    // anything else, which the catch turns into the raw text.
                    retVal = FormatBool(Boolean.Parse(strValue), strKey);
                }
                else if (valueType.Equals(typeof(Int32)) || valueType.Equals(typeof(Double)))
                {
                    // Numeric text must use invariant notation, e.g. 1234.5, whatever the locale's
                    // culture; Int32 values are parsed as double too.
                    retVal = FormatDouble(Double.Parse(strValue,CultureInfo.InvariantCulture), strKey, options);
                }
                else if (valueType.Equals(typeof(DateTime)))
                {
                    // DateTime.Parse reads the text with the current thread culture, not
                    // m_cultureInfo, and FormatDateTime then treats the result as UTC.
                    retVal = FormatDateTime(DateTime.Parse(strValue));
                }
                else if (valueType.Equals(typeof(TimeSpan)))
                {
                    // The text is a number of seconds, e.g. 3725.9 gives 01:02:05 once
                    // FormatTimeSpan drops the milliseconds.
                    retVal = FormatTimeSpan(TimeSpan.FromSeconds(Double.Parse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture)),
                        strKey);
                }
                else if (valueType.Equals(typeof(string)))
                {
                    retVal = strValue;
                }
            }
            catch (Exception)
            {
                // Any parse or format failure returns the original text, so callers still get
                // something printable.
                retVal = strValue;
            }
            return retVal;
        }

        private string FormatBool(bool value, string key)
        {
            // Example: key ENABLED with true yields the ENABLED entry, a space, and the
            // ENABLED_TRUE entry from the GenericComponents server resources.
            return Lang["GenericComponents"].Server[key] + " " + Lang["GenericComponents"].Server[key + (value ? "_TRUE" :"_FALSE")];
        }

        private string FormatDouble(double value, string strKey, FormatOptions options)
        {
            string retVal;
            // Keys such as SHORT_TIME_SPAN, matched ignoring case, treat the number as seconds and
            // skip unit conversion.
            if (strKey.IndexOf("TIME_SPAN", StringComparison.InvariantCultureIgnoreCase) > -1)
            {
                retVal = FormatTimeSpan(TimeSpan.FromSeconds((double)value),strKey);
            }
            else if (Measurement.HasConversion(strKey))
            {
                // The converted measure carries the target unit and format string from the table's
                // definition for this key.
                Measure m = Measurement.Convert(strKey, value);
                string unit = string.Empty;
                if(options.IncludeUnitName)
                {
                    // The unit text is looked up in the Units resources by the unit's symbol;
                    // without it the result still ends in a trailing space.
                    unit = Lang["Units"].Server[m.Unit.Symbol];
                    
                }
                if (options.IgnoreFormat)
                {
                    // IgnoreFormat prints the converted value with the culture's default numeric
                    // formatting.
                    retVal = string.Format(CultureInfo.NumberFormat, "{0}", m.Value) + " " + unit;
                }
                else if (m.Value < 1)
                {
                    // Every value below 1, negatives included, gets one decimal and overrides the
                    // measure's format, e.g. 0.25 prints as 0.3 and -12 as -12.0.
                    retVal = string.Format(CultureInfo.NumberFormat, "{0:0.0}", m.Value) + " " + unit;
                }
                else
                {
                    // Otherwise the measure's format is spliced into the placeholder, e.g. a
                    // format of N2 makes 1234.5 print as 1,234.50 under an English culture.
                    retVal = string.Format(CultureInfo.NumberFormat, "{0:" + m.FormatString + "}", m.Value) + " " + unit;
                }
            }
            else
            {
                // Keys without a conversion are printed as plain numbers in the locale's number
                // format.
                retVal = value.ToString(CultureInfo.NumberFormat);
            }
            return retVal;
        }

        public string FormatDateTime(DateTime value)
        {
            string retVal = null;

            // The value is shifted into the locale's time zone first and then printed with the
            // culture's general date-time pattern.
            retVal = this.TimeZone.ToLocalTime(value).ToString(CultureInfo.DateTimeFormat);
            return retVal;
        }

        public string FormatTimeSpan(TimeSpan ts, string strKey)
        {
            string retVal = null;
            // Drops the millisecond part, e.g. 1.750 seconds becomes 1 second.
            ts = ts.Add(TimeSpan.FromMilliseconds(ts.Milliseconds * -1));
            if (Measurement.HasConversion(strKey))
            {
                // Keys in the measurement table, such as SHORT_TIME_SPAN, use the culture-aware
                // short format g, e.g. 1:2:03:04 for one day, two hours, three minutes and four
                // seconds.
                retVal = string.Format(m_cultureInfo, "{0:g}", ts);    
            }
            else
            {
                // Other keys get a fixed layout with the day count only when non-zero, e.g. 93784
                // seconds give 1 02:03:04 and 3725 seconds give 01:02:05.
                string strFormat = ts.Days > 0 ? "{0} {1:00}:{2:00}:{3:00}" : "{1:00}:{2:00}:{3:00}";
                retVal = string.Format(strFormat, ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
            }
            return retVal;
        }

        public string LocalizeDateTime(string strKey, DateTime dateTime)
        {
            // Without a known key the sortable ISO 8601 pattern s is used, and unlike
            // FormatDateTime no time-zone shift is applied.
            string strVal = dateTime.ToString("s"); // ISO 8601
            if (!string.IsNullOrEmpty(strKey) && Measurement.HasConversion(strKey))
            {
                // Known keys use their definition's format, e.g. LONG_DATE maps to the long date
                // pattern D that MeasurementTable seeds.
                strVal = dateTime.ToString(Measurement.Measures[strKey].Format, m_cultureInfo);
            }
            return strVal;
        }
        #region properties

        public CultureInfo CultureInfo
        {
            get { return m_cultureInfo; }
        }

        public Language Lang
        {
            get { return m_lngLanguage; }
        }

        public MeasurementTable Measurement
        {
            get { return m_measurement; }
        }

        public TimeZone TimeZone
        {
            get { return m_TimeZone; }
        }
        #endregion


        #region object overrides
        public override string ToString()
        {
            return string.Format("Locale: {0}, {1}, {2}", Lang, Measurement, TimeZone);
        }
        #endregion
    }
}
