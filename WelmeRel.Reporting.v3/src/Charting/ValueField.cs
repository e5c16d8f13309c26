/*
 * Describes one chart value as a pair of report expressions, a value and its label, and defines a
 * serializable collection of such pairs. RegionChart evaluates Expression over groups of data
 * rows, and evaluates Label once per series for the legend text.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Privitix.Serialization;

namespace WelmeRel.Reporting.v3.Charting
{
    [Serialize]
    public class ValueField
    {
        private String m_strExpression;
        private String m_strLabel;

        [Serialize("expression")]
        [XmlAttribute("expression")]
        public String Expression
        {
            get { return this.m_strExpression; }
            set { this.m_strExpression = value; }
        }

        [Serialize("labelExpression")]
        [XmlAttribute("labelExpression")]
        public String Label
        {
            get { return this.m_strLabel; }
            set { this.m_strLabel = value; }
        }
    }


    /// <summary>
    /// Holds the chart's Y fields; the second constructor fills it from an existing sequence.
    /// </summary>
    [Serialize]
    public class ValueFieldCollection : ItemCollection<ValueField>
    {
        private String m_strPrefix;
        public ValueFieldCollection()
            : base()
        {
        }

        public ValueFieldCollection(IEnumerable<ValueField> series) : base(series)
        {
        }

    }
}
