/*
 * Page orientation. XmlEnum makes each member's XML name equal to its C# name.
 */
using System.Xml.Serialization;

namespace Privitix.Localization
{
    public enum PageFormat
    {
        [XmlEnum(Name="Auto")]      Auto,
        [XmlEnum(Name="Landscape")] Landscape,
        [XmlEnum(Name="Portrait")]  Portrait
    }
}
