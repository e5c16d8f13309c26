using System;
using System.Xml.Serialization;
using Privitix.Directory;
using Privitix.Localization;
using Privitix.Serialization;

namespace WelmeRel.Reporting.v3
{
    /// <summary>
    /// Defines a standard page in GDSL.
    /// </summary>
    [SerializeAttribute()]
    public class PageDefinition
    {
        /// <summary>
        /// Height of a standard A4 page in WebKit pixels.
        /// </summary>
        private const int PAGE_HEIGHT_A4 = 842;

        /// <summary>
        /// Height of a standard letter page in WebKit pixels.
        /// </summary>
        private const int PAGE_HEIGHT_LETTER = 828;
        
        /// <summary>
        /// Width of a standard A4 page in WebKit pixels.
        /// </summary>
        private const int PAGE_WIDTH_A4 = 595;
        /// <summary>
        /// Width of a standard letter page in WebKit pixels.
        /// </summary>
        private const int PAGE_WIDTH_LETTER = 576;

        /// <summary>
        /// Page size type from the user settings.
        /// </summary>
        [XmlElement(ElementName = "pageSize")]
        [SerializeAttribute()]
        public PageSize PageSize
        {
            get
            {
                // Read from the user settings; fall back to A4 if none is stored.
                UserSettings userSettings = new UserSettings();
                // Loads the settings on every read, so the height and width each reload the paper
                // size for the current session user.
                userSettings.LoadByKey(null, Session.CurrentSession.UserID, SettingsKeys.PAPER_SIZE);
                object val = userSettings.GetValue(SettingsKeys.PAPER_SIZE);
                if (val != null)
                {
                    // Matches the stored value by enum name, ignoring case; a name that is not a
                    // PageSize member throws.
                    return (PageSize)Enum.Parse(typeof(PageSize),val.ToString(), true); 
                }
                return PageSize.A4;
            }
        }

        /// <summary>
        /// Page format A4 or A3.
        /// </summary>
        [XmlElement(ElementName="pageFormat")]
        [SerializeAttribute()]
        public PageFormat PageFormat { get; set; }

        /// <summary>
        /// Page height in pixels.
        /// </summary>
        [XmlAttribute("height")]
        [SerializeAttribute()]
        public double Height 
        { 
            get 
            {
                // Letter gives 828; every other size falls back to the A4 height of 842.
                return PageSize == PageSize.Letter ? PAGE_HEIGHT_LETTER : PAGE_HEIGHT_A4;
            }
        }  

        /// <summary>
        /// Page width in pixels.
        /// </summary>
        [XmlAttribute("width")]
        [SerializeAttribute()]
        public double Width 
        { 
            get
            {
                // Letter gives 576; every other size falls back to the A4 width of 595.
                return PageSize == PageSize.Letter ? PAGE_WIDTH_LETTER : PAGE_WIDTH_A4;
            }
        }

        /// <summary>
        /// Column widths.
        /// </summary>
        [XmlArray("columnWidths")]
        [SerializeAttribute(ArrayItemType = typeof(double))]
        public double[] ColumnWidths { get; set; }
    }
}
