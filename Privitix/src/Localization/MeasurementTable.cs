/*
 * Holds a named set of measure definitions keyed by measure key, each pairing a converter with
 * source and target units and a format string. Convert runs a definition's converter forward and
 * labels the result with the target unit; InverseConvert runs the converter's inverse and labels
 * it with the source unit. Unknown keys pass the value through unchanged. The constructor seeds
 * fixed date, time and time-span keys that Locale uses only for their format strings, read through
 * Measures.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Privitix.Serialization;
using NLog;

namespace Privitix.Localization
{
    /// <summary>
    /// Represents a Localized MeasurementTable
    /// </summary>
    [Serialize]
    public class MeasurementTable : ILocaleResource
    {
        #region fields
        /// <summary>
        /// The Name of the Measurement
        /// </summary>
        private String m_strName;

        /// <summary>
        /// Always replaced by the dictionary passed to the constructor.
        /// </summary>
        private Dictionary<string, MeasureDefinition> m_DictMeasures = new Dictionary<string,MeasureDefinition>();

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        #endregion
        #region properties

        /// <summary>
        /// The measure definitions by measure key
        /// </summary>
        [Serialize]
        public Dictionary<string, MeasureDefinition> Measures
        {
            get
            {
                return m_DictMeasures;
            }
        }
        #endregion
        /// <summary>
        /// Initializes a new instance of the MeasurementTable class.
        /// </summary>
        public MeasurementTable()
            : this("Unknown", new Dictionary<string, MeasureDefinition>())
        {

        }

        /// <summary>
        /// Initializes a new instance of the MeasurementTable class.
        /// </summary>
        /// <param name="strName">The name of the measurement</param>
        /// <param name="measurements">The measure definitions to be used for the measurement</param>
        internal MeasurementTable(string strName, Dictionary<string, MeasureDefinition> measurements)
        {
            m_strName = strName;
            // The caller's dictionary is kept by reference, so the seeded keys below are added to
            // that same object.
            m_DictMeasures = measurements;

            // Seeding runs after assignment and skips keys already present, so definitions
            // supplied by the caller win; the letters are standard .NET date and time format
            // specifiers.
            m_addFormat("LONG_DATE", "D");
            m_addFormat("SHORT_DATE", "d");
            m_addFormat("SHORT_DATE_TIME", "g");
            m_addFormat("FULL_DATE_TIME", "F");
            m_addFormat("MONTH_DAY", "m");
            m_addFormat("SHORT_TIME", "t");
            m_addFormat("LONG_TIME", "T");
            m_addFormat("YEAR_MONTH", "y");
            // Both time-span keys map to g, the culture-aware short TimeSpan format, which
            // Locale.FormatTimeSpan applies to any key found here.
            m_addFormat("SHORT_TIME_SPAN", "g");
            m_addFormat("LONG_TIME_SPAN", "g");
        }
        private void m_addFormat(string strKey, string strFormat)
        {
            // Empty keys or formats and keys already defined are ignored, so adding the same key
            // twice leaves one entry.
            if (!string.IsNullOrEmpty(strKey) && !string.IsNullOrEmpty(strFormat) && !m_DictMeasures.ContainsKey(strKey))
            {
                LinearConverter c = new LinearConverter("Linear", 1, 0);
                // Source and target use the same NONE resource keys, so these entries carry no
                // real unit text.
                Unit uSource = new Unit("UNIT_NAME_NONE", "UNIT_SYMBOL_NONE", "UNIT_PLURAL_NONE");
                Unit uTarget = new Unit("UNIT_NAME_NONE", "UNIT_SYMBOL_NONE", "UNIT_PLURAL_NONE");
                m_DictMeasures.Add(strKey, new MeasureDefinition(c, uSource, uTarget, strFormat));
            }
        }
        #region localeresource
        public bool EnableCache
        {
            get { return true; }
        }
        [Serialize]
        public string Name
        {
            get
            {
                return m_strName;
            }
        }
        [Serialize]
        public string DisplayName
        {
            get
            {
                // The display name is the same as Name.
                return Name;
            }
        }
        #endregion
        /// <summary>
        /// Check if the key exists in the Measurement
        /// </summary>
        public bool HasConversion(string strMeasureKey)
        {
            // Dictionary.ContainsKey throws on a null key, so null is answered here with false.
            if (strMeasureKey == null) return false;
            return m_DictMeasures.ContainsKey(strMeasureKey);
        }

        public Measure Convert(string strMeasureKey, double dblValue)
        {
            return Convert(strMeasureKey, dblValue, false);
        }

        public Measure InverseConvert(string strMeasureKey, double dblValue)
        {
            return Convert(strMeasureKey, dblValue, true);
        }

        protected virtual Measure Convert(string strMeasureKey, double dblValue, bool bInverse)
        {
            Measure m = new Measure();
            try
            {
                // This value is overwritten by TryGetValue in both outcomes.
                MeasureDefinition m2 = new MeasureDefinition();
                if (!m_DictMeasures.TryGetValue(strMeasureKey, out m2))
                {
                    // An unknown key returns the input unchanged with an empty Unit, and Measure
                    // turns the empty format into G.
                    m = new Measure(dblValue, new Unit(), string.Empty);
                }
                else
                {
                    if (!bInverse)
                    {
                        // Forward conversion labels the result with the target unit.
                        m = new Measure(m2.Converter.Convert(dblValue), m2.TargetUnit, m2.Format);
                    }
                    else
                    {
                        // Inverse conversion maps a displayed value back and labels it with the
                        // source unit.
                        m = new Measure(m2.Converter.GetInverse().Convert(dblValue), m2.SourceUnit, m2.Format);

                    }
                }

            }
            catch (Exception e)
            {
                // On failure, e.g. a null key reaching TryGetValue or a throwing converter, the
                // error is logged with table, key and value, and the default Measure with value 0
                // and a null format is returned.
                m_nlog.ErrorException(e.GetType().FullName, e);
                m_nlog.Error("Error Converting. Measure Table = {0} Measure Key = {1}, dblValue = {2}",
                    this, strMeasureKey, dblValue);
            }
            return m;
        }
        #region object overrides
        public override string ToString()
        {
            return Name;
        }
        #endregion

        /// <summary>
        /// A default instance has a null converter, so converting through it throws and Convert's
        /// catch returns the default Measure.
        /// </summary>
        [Serialize]
        public struct MeasureDefinition
        {
            private IConverter m_Converter;
            private Unit m_SourceUnit;
            private Unit m_TargetUnit;
            private string m_strFormat;

            internal MeasureDefinition(IConverter converter, Unit uSource, Unit uTarget, string strFormat)
            {
                m_Converter = converter;
                m_SourceUnit = uSource;
                m_TargetUnit = uTarget;
                m_strFormat = strFormat;
            }

            #region properties
            /// <summary>
            /// The Converter to be used to convert the values
            /// </summary>
            [Serialize]
            public IConverter Converter
            {
                get
                {
                    return m_Converter;
                }
            }

            /// <summary>
            /// The Source Unit for the Measurement
            /// </summary>
            [Serialize]
            public Unit SourceUnit
            {
                get
                {
                    return m_SourceUnit;
                }
            }

            /// <summary>
            /// The target Unit for the measurement
            /// </summary>
            [Serialize]
            public Unit TargetUnit
            {
                get
                {
                    return m_TargetUnit;
                }
            }

            /// <summary>
            /// Format string
            /// </summary>
            [Serialize("formatStr")]
            public string Format
            {
                get { return m_strFormat; }
            }
            #endregion
        }
    }
}
