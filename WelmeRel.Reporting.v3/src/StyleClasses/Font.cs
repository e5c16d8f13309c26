/*
 * Simple font description for report styling, holding family, size, italic and bold.
 */
using System;

using System.Drawing;

namespace WelmeRel.Reporting.v3.StyleClasses
{
    public class Font
    {
        private string m_sFamily;
        private double m_dSize;

        public double Size
        {
            get { return m_dSize; }
            set { m_dSize = value; }
        }

        public string Family
        {
            get { return m_sFamily; }
            set 
            { 
                // Keeps only the text before the first comma and strips single quotes from its
                // ends, so "'My Font', serif" becomes "My Font". Surrounding spaces are not
                // trimmed, and an empty first entry such as ",serif" falls back to Verdana.
                m_sFamily = value.Split(new char[] { ',' })[0].Trim(new char[] { '\'' });
                if (string.IsNullOrEmpty(m_sFamily))
                    m_sFamily = "Verdana";
            }
        }

        public bool Italic
        {
            get;
            set;
        }

        public bool Bold
        {
            get;
            set;
        }
    }
}
