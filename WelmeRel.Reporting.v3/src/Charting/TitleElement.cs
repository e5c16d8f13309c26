using WelmeRel.Reporting.v3.StyleClasses;
using System;
using System.Xml.Serialization;
using Privitix.Serialization;

namespace WelmeRel.Reporting.v3.Charting
{
    /// <summary>
    /// This is an Element where a title can be specified for charting.
    /// </summary>
    [Serialize]
    public class TitleElement
    {
        private Layout m_Layout;    //Contains all layouting information for this column, allowing them to differ from each other.
        private String m_strExpression = String.Empty;
        private String m_strDocking = String.Empty;
        private Boolean m_bShow = false;

        [Serialize("expression")]
        [XmlAttribute("expression")]
        public String Expression
        {
            get { return this.m_strExpression; }
            set { this.m_strExpression = value; }

        }
        [Serialize("docking")]
        [XmlAttribute("docking")]
        public String Docking
        {
            get { return this.m_strDocking; }
            set { this.m_strDocking = value; }
        }

        [Serialize("show")]
        [XmlAttribute("show")]
        public Boolean Show
        {
            get { return this.m_bShow; }
            set { this.m_bShow = value; }
        }

        /// <summary>
        /// This define how the title should look.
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
