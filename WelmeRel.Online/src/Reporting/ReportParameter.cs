/*
 * Base of all report parameters; Visible is excluded from XML serialization.
 */
namespace WelmeRel.Online.Reporting
{
    [System.Xml.Serialization.XmlRootAttribute()]
    public abstract class ReportParameter
    {
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Visible { get; set; }
    }
}
