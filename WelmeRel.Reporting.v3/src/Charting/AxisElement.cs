/*
 * Holds the serializable settings for one chart axis as plain strings and flags: a title
 * expression, a unit name, and minimum, maximum and interval text. RegionChart reads these when it
 * configures an axis, and each Has flag must be true before the matching text is used at all.
 */
using System;
using System.Xml.Serialization;
using Privitix.Serialization;
using System.ComponentModel;

namespace WelmeRel.Reporting.v3.Charting
{
    [Serialize]
    public class AxisElement
    {
        private string m_strLabel = string.Empty;
        private string m_strUnit = string.Empty;
        private string m_strTypeName = typeof(string).FullName;
        private System.Type m_Type = null;
        private TypeConverter m_Converter = null;

        private bool m_bHasMinValue = false;
        private bool m_bHasMaxValue = false;

        private string m_strMinValue = string.Empty;
        private string m_strMaxValue = string.Empty;

        private bool m_bHasInterval = false;
        private string m_strInterval = "";

        [Serialize("title")]
        [XmlAttribute("title")]
        public string Title
        {
            get { return this.m_strLabel; }
            set { this.m_strLabel = value; }
        }

        /// <summary>
        /// Names a locale measure. Empty or "None" means no unit, and a name ending in _TIME_SPAN
        /// makes RegionChart derive the interval itself, in seconds.
        /// </summary>
        [Serialize("unit")]
        [XmlAttribute("unit")]
        public string Unit
        {
            get { return this.m_strUnit; }
            set { this.m_strUnit = value; }

        }

        /// <summary>
        /// This is an expression, not a number. RegionChart evaluates it with the axis unit and
        /// falls back to reading the raw text as a number.
        /// </summary>
        [Serialize("minValue")]
        [XmlAttribute("minValue")]
        public string MinValue
        {
            get { return this.m_strMinValue; }
            set { this.m_strMinValue = value; }
        }
        [Serialize("maxValue")]
        [XmlAttribute("maxValue")]
        public string MaxValue
        {
            get { return this.m_strMaxValue; }
            set { this.m_strMaxValue = value; }
        }
        [Serialize("hasMinValue")]
        [XmlAttribute("hasMinValue")]
        public bool HasMinValue
        {
            get { return this.m_bHasMinValue; }
            set { this.m_bHasMinValue = value; }
        }
        [Serialize("hasMaxValue")]
        [XmlAttribute("hasMaxValue")]
        public bool HasMaxValue
        {
            get { return this.m_bHasMaxValue; }
            set { this.m_bHasMaxValue = value; }
        }

        [Serialize("hasInterval")]
        [XmlAttribute("hasInterval")]
        public bool HasInterval
        {
            get { return this.m_bHasInterval; }
            set { this.m_bHasInterval = value; }
        }
        /// <summary>
        /// For date units this is a count followed by a DateTimeIntervalType name, such as "2
        /// Days". For other units it is a plain invariant-culture number. It is unused for
        /// time-span units.
        /// </summary>
        [Serialize("interval")]
        [XmlAttribute("interval")]
        public string Interval
        {
            get { return this.m_strInterval; }
            set { this.m_strInterval = value; }
        }
        public AxisElement()
            : base()
        {
            
        }        
    }
}
