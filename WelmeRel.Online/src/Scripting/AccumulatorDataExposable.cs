using System;
using Jint.Native;
using Privitix.Geo;

namespace WelmeRel.Online.Scripting
{    
    /// <summary>
    /// Represetation of accumulator data.
    /// </summary>
    [EditorDescription("Represetation of accumulator data.")]
    public class AccumulatorDataExposable : Exposable
    {
        private readonly Accumulator.AccumulatorData m_data;
        private readonly IGlobal m_global;

        /// <summary>
        /// Only global is null-checked, because utc needs its DateClass; data is stored without a
        /// check.
        /// </summary>
        public AccumulatorDataExposable(Accumulator.AccumulatorData data, IGlobal global)
        {
            if (global == null)
                throw new ArgumentNullException("global");

            this.m_data = data;
            this.m_global = global;
        }

        /// <summary>
        /// Name of the accumulator
        /// </summary>
        [EditorDescription("Name of the accumulator")]
        public string name
        {
            get { return m_data.AccumulatorName; }
        }

        /// <summary>
        /// Value of the accumulator
        /// </summary>
        [EditorDescription("Value of the accumulator")]
        public double value
        {
            get { return m_data.Value; }
        }

        /// <summary>
        /// Raw value of the accumulator
        /// </summary>
        [EditorDescription("Raw value of the accumulator")]
        public double rawValue
        {
            get { return m_data.RawValue; }
        }

        /// <summary>
        /// Correction of the accumulator
        /// </summary>
        [EditorDescription("Correction of the accumulator")]
        public double correction
        {
            get { return m_data.Correction; }
        }

        /// <summary>
        /// Measuer key
        /// </summary>
        [EditorDescription("Measuer key")]
        public string localeKey
        {
            // Scripts read this as localeKey, although it returns the measure key.
            get { return m_data.MeasureKey; }
        }

        /// <summary>
        /// Timestamp in UTC
        /// </summary>
        [EditorDescription("Timestamp in UTC")]
        public JsDate utc
        {
            // Each read builds a new script Date, so two reads give two objects holding the same
            // time.
            get { return m_global.DateClass.New(m_data.TimeStamp); }
        }
    }
}
