using System.Xml.Serialization;
using Privitix.Serialization;

namespace Privitix.Localization
{
    /// <summary>
    /// The XmlEnum names below fix the serialized text.
    /// </summary>
    [Serialize]
    public enum PageSize
    {
        /// <summary>
        /// A4 paper format. 210mm x 297mm
        /// </summary>
        [XmlEnum(Name = "A4")]
        A4,
        
        /// <summary>
        /// US Letter. 8.5 x 11 inch
        /// </summary>
        [XmlEnum(Name = "Letter")]
        Letter
    }
}
