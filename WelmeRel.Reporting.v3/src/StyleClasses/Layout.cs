/*
 * Holds an inline CSS-like style string as a dictionary of property names to values, and derives
 * typed views from it: colours, borders, width, alignment, font, padding and visibility. Style
 * writes go through SetElement, which skips properties marked immutable and removes a property
 * when given null. Borders, Font and Padding are built on first read and cached, so later Style
 * changes do not rebuild them. Also defines AccumulatorField, a serializable set of string
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Xml.Serialization;
using Privitix.Serialization;

namespace WelmeRel.Reporting.v3.StyleClasses
{
    [Serialize()]
    public class Layout
    {
        /// <summary>
        /// Keys and values are stored trimmed. Insertion order is the order the Style getter writes
        /// them in.
        /// </summary>
        Dictionary<string, string> m_styleElements = new Dictionary<string, string>();
        /// <summary>
        /// A key's presence marks the property locked; the bool value is never read.
        /// </summary>
        Dictionary<string, bool> m_locked = new Dictionary<string, bool>(); 
        ElementBorders m_borders;
        ElementPadding m_padding;
        Font m_Font;

        /// <summary>
        /// Initializez an empty Layout
        /// </summary>
        public Layout()
        {

        }

        /// <summary>
        /// Initializez an Layout with the supplied Style string
        /// </summary>
        public Layout(string strStyle)
        {
            Style = strStyle;
        }

        /// <summary>
        /// Gets or sets the style attribute
        /// </summary>
        [Serialize()]
        [XmlAttribute("style")]
        public string Style
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (string strKey in m_styleElements.Keys)
                {
                    sb.AppendFormat("{0}:{1};", strKey, m_styleElements[strKey]);
                }
                // Example: color → red, width → 50% gives "color:red;width:50%".
                return sb.ToString().TrimEnd(';');
            }
            // Merges into the existing elements instead of replacing them. An element is applied
            // only if it splits into exactly two parts on ':', so a value containing a colon is
            // ignored.
            set
            {
                if(!String.IsNullOrEmpty(value))
                {
                    string[] elements = value.Split(';');

                    foreach (string strElement in elements)
                    {
                        if (!String.IsNullOrEmpty(strElement.Trim()))
                        {
                            string[] keyvalue = strElement.Split(':');
                            if (keyvalue.Length == 2)
                            {
                                SetElement(keyvalue[0], keyvalue[1]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the background color as a System.Drawing.Color-struct 
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                return GetElement("background-color").GetColorFromHtmlOrDefault();
            }
        }

        /// <summary>
        /// Gets the text-color as a System.Drawing.Color-struct 
        /// </summary>
        public Color Color
        {
            get
            {
                // Missing or unreadable colours fall back to black.
                return GetElement("color").GetColorFromHtmlOrDefault(System.Drawing.Color.Black);
            }
        }

        /// <summary>
        /// Gets the borders
        /// </summary>
        public ElementBorders Borders
        {
            // The single border shorthand is cloned per side, so each side can later get its own
            // width. Without it, each side is read separately and is null when absent.
            get
            {
                if (m_borders == null)
                {
                    m_borders = new ElementBorders();
                    string borders = GetElement("border");
                    string width = GetElement("border-width");

                    //std sqle format is  "<style> <color>"
                    if (!string.IsNullOrEmpty(borders.Trim()))
                    {
                        BorderDefinition border = this.GetBorderFromString(borders);
                        m_borders.Top = (BorderDefinition)border.Clone();
                        m_borders.Right = (BorderDefinition)border.Clone();
                        m_borders.Bottom = (BorderDefinition)border.Clone();
                        m_borders.Left = (BorderDefinition)border.Clone();
                    }
                    else
                    {
                        m_borders.Top = this.GetBorderFromString(GetElement("border-top"));
                        m_borders.Right = this.GetBorderFromString(GetElement("border-right"));
                        m_borders.Bottom = this.GetBorderFromString(GetElement("border-bottom"));
                        m_borders.Left = this.GetBorderFromString(GetElement("border-left"));
                    }

                    // Widths are read from one border-width element of four space-separated values
                    // in top, right, bottom, left order, with optional "px".
                    SetBorderWidth(width);  //must be here because the user can set the last style element and then the bordeer will be null as BorderDefinition will be null. 
                }
                return m_borders;
            }
        }

        /// <summary>
        /// Gets the width in percentages (i.e. 10 = 10 percent)
        /// </summary>
        public double Width
        {
            get
            {
                // Example: "25%" gives 25. Anything unparsable, including a missing width, gives
                // 0.
                string width = GetElement("width").Replace("%", string.Empty);
                double w = 0;
                double.TryParse(width, out w);
                return w;
            }
        }
        /// <summary>
        /// Gets the text-alignment
        /// </summary>
        public Alignments TextAlign
        {
            get
            {
                string a = GetElement("text-align");
                if (!String.IsNullOrEmpty(a))
                {
                    // Parsing ignores case. A value that is not an Alignments name throws.
                    return (Alignments)Enum.Parse(typeof(Alignments), a.ToString(), true);
                }
                else
                {
                    return Alignments.Left;
                }
            }
        }

        /// <summary>
        /// Gets the Font used in the element
        /// </summary>
        public Font Font
        {
            get
            {
                try
                {
                    if (m_Font == null)
                    {
                        m_Font = new Font();
                        m_Font.Bold = this.GetElement("font-weight").Equals("bold");
                        m_Font.Italic = this.GetElement("font-style").Equals("italic");
                        m_Font.Family = this.GetElement("font-family");

                        string strFontSize = GetElement("font-size");
                        // The "px" or "pt" unit must follow at least one character, since the
                        // check is IndexOf > 0.
                        if (strFontSize.IndexOf("px") > 0)
                        {
                            // Example: "12px" gives 12 * 72 / 92 = 9.39, rounded to 9.
                            m_Font.Size = Math.Round(float.Parse(strFontSize.Substring(0, strFontSize.Length - 2)) * 72 / 92); // 92 dpi        
                        }
                        else if (strFontSize.IndexOf("pt") > 0)
                        {
                            m_Font.Size = float.Parse(strFontSize.Substring(0, strFontSize.Length - 2));
                        }
                        else
                        {
                            // Example: "14pt" gives 14, "10" gives 10, and an empty value gives
                            // -1. Any other unit makes int.Parse throw.
                            m_Font.Size = string.IsNullOrEmpty(strFontSize) ? -1 : int.Parse(strFontSize);
                        }

                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                return m_Font;
            }
        }

        /// <summary>
        /// Gets the padding in all four directions
        /// </summary>
        public ElementPadding Padding
        {
            get
            {
                if (m_padding == null)
                {
                    // The whole padding value is handed to ElementPadding to split into four
                    // directions.
                    m_padding = new ElementPadding(GetElement("padding"));
                }
                return m_padding;
            }
        }

        /// <summary>
        /// Locks are checked against the trimmed property name in SetElement, so lock names should
        /// be given without surrounding spaces.
        /// </summary>
        public void SetPropertyImmutable(string property, bool immutal)
        {
            if (immutal) m_locked[property] = true;
            else m_locked.Remove(property); 
        }
        public bool IsImmutable(string property)
        {
            return m_locked.ContainsKey(property); 
        }

        [XmlIgnore()]
        public bool Visible
        {
            get
            {
                return GetElement("display") != "none";
            }
            set
            {
                // true passes null, which removes display. false stores "none".
                SetElement("display", value ? null : "none"); 
            }
        }

        #region "Private helper classes"

        /// <summary>
        /// Converts a border-string to a BorderDefinition. If the stylestring is empty then NULL will be returned.
        /// </summary>
        private BorderDefinition GetBorderFromString(string border_attr)
        {
            // Expects "<style> <color>". A value with one word uses black as the colour.
            if (string.IsNullOrEmpty(border_attr)) return null;
            // The style word is parsed case-insensitively as BorderStyles, and an unknown word
            // throws.
            string[] borders = border_attr.Split(' ');

            BorderStyles style = (BorderStyles)Enum.Parse(typeof(BorderStyles), borders[0], true);
            Color color = borders.Length > 1 ? borders[1].GetColorFromHtmlOrDefault(System.Drawing.Color.Black) : System.Drawing.Color.Black;

            BorderDefinition definition = new BorderDefinition() { BorderColor = color, Style = style };
            return definition;
        }

        /// <summary>
        /// Applies border-widths style
        /// </summary>
        private void SetBorderWidth(string border_widths)
        {
            // If there are fewer than four widths, a value does not parse, or a side's border is
            // null, the exception is swallowed. Widths already set stay, and later ones are
            // skipped.
            try
            {
                if (!string.IsNullOrEmpty(border_widths))
                {
                    string[] widths = border_widths.Split(' ');
                    m_borders.Top.Width = double.Parse(widths[0].Replace("px", string.Empty));
                    m_borders.Right.Width = double.Parse(widths[1].Replace("px", string.Empty));
                    m_borders.Bottom.Width = double.Parse(widths[2].Replace("px", string.Empty));
                    m_borders.Left.Width = double.Parse(widths[3].Replace("px", string.Empty));
                }
            }
            catch
            {
            }
        }

        #endregion

        #region "Private helpers"

        string GetElement(string style)
        {
            if (m_styleElements.ContainsKey(style)) return m_styleElements[style];
            else return string.Empty;
        }

        /// <summary>
        /// Non-empty values are stored trimmed. null removes the property. An empty string changes
        /// nothing. All of this is skipped for locked properties.
        /// </summary>
        void SetElement(string style, string val)
        {
            if (!IsImmutable(style.Trim()))
            {
                if (!String.IsNullOrEmpty(style) && !String.IsNullOrEmpty(val))
                {
                    m_styleElements[style.Trim()] = val.Trim();
                }
                else if (!String.IsNullOrEmpty(style) && val == null && m_styleElements.ContainsKey(style.Trim()))
                {
                    m_styleElements.Remove(style.Trim()); 
                }
                
            }
        }

        #endregion

        /// <summary>
        /// Static Layout for no styles.
        /// </summary>
        public static Layout Empty
        {
            get
            {
                // A new instance is returned on each read, so changing one Empty layout never
                // affects another.
                return new Layout();
            }
        }


    }

    [Serialize]
    public class AccumulatorField
    {
        /// <summary>
        /// Every string property starts as empty rather than null.
        /// </summary>
        public AccumulatorField()
        {
            Name = string.Empty;
            TypeName = string.Empty;
            AssemblyName = string.Empty;
            UserIDField = string.Empty;
            TimeStampField = string.Empty;
            FieldName = string.Empty;
        }
        [Serialize]
        public string Name
        {
            get;
            set;
        }
        [Serialize]
        public string FieldName
        {
            get;
            set;
        }

        [Serialize]
        public string TypeName
        {
            get;
            set;
        }
        [Serialize]
        public string AssemblyName
        {
            get;
            set;
        }
        [Serialize]
        public string UserIDField
        {
            get;
            set;
        }
        [Serialize]
        public string TimeStampField
        {
            get;
            set;
        }
    }
}
