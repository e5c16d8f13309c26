/*
 * Holds serializable legend settings: whether a legend is shown, where it docks and an expression
 * for its title. RegionChart adds a legend only when Show is true, and uses the evaluated
 * expression as the legend's title.
 */
using WelmeRel.Reporting.v3.StyleClasses;
using System.Xml.Serialization;
using Privitix.Serialization;

namespace WelmeRel.Reporting.v3.Charting
{
    [Serialize]
    public class LegendElement
    {
        private Layout m_Layout;
        private string m_strExpression = string.Empty;
        private string m_strDocking = string.Empty;
        private bool m_bShow = false;

        /// <summary>
        /// Serialized as titleExpression. When Show is true, Docking must name a chart Docking
        /// member exactly, because it goes through Enum.Parse.
        /// </summary>
        [Serialize("titleExpression")]
        [XmlAttribute("titleExpression")]
        public string Expression
        {
            get { return this.m_strExpression; }
            set { this.m_strExpression = value; }

        }
        [Serialize("docking")]
        [XmlAttribute("docking")]
        public string Docking
        {
            get { return this.m_strDocking; }
            set { this.m_strDocking = value; }
        }

        [Serialize("show")]
        [XmlAttribute("show")]
        public bool Show
        {
            get { return this.m_bShow; }
            set { this.m_bShow = value; }
        }

        /// <summary>
        /// This define how the legend should look.
        /// </summary>
        [Serialize("layout")]
        [XmlElement("Layout")]
        public Layout Layout
        {
            get { return this.m_Layout; }
            set { this.m_Layout = value; }
        }
    }
}
