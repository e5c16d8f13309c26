using System;

using System.Drawing;

namespace WelmeRel.Reporting.v3.StyleClasses
{
    /// <summary>
    /// Represents the style of a specific border (e.g. the right border of a frame)
    /// </summary>
    public class BorderDefinition: ICloneable
    {
        /// <summary>
        /// Width, style and colour together describe one side of a frame.
        /// </summary>
        public double Width
        {
            get;
            set;
        }
        public BorderStyles Style
        {
            get;
            set;
        }
        public Color BorderColor
        {
            get;
            set;
        }

        /// <summary>
        /// Color is a value type, so the copy shares no state with the original and can be changed
        /// freely.
        /// </summary>
        public object Clone()
        {
            BorderDefinition objClone = new BorderDefinition();
            objClone.BorderColor = this.BorderColor;
            objClone.Style = this.Style;
            objClone.Width = this.Width;

            return objClone;
        }
    }
}
