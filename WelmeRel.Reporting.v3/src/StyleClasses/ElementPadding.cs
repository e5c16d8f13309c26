/*
 * Parses a space-separated padding string into four read-only side values. The values are read in
 * top, right, bottom, left order and default to 0.
 */
using System;

namespace WelmeRel.Reporting.v3.StyleClasses
{
    public class ElementPadding
    {
        private double m_dTop = 0;
        private double m_dLeft = 0;
        private double m_dRight = 0;
        private double m_dBottom = 0;

        public ElementPadding(string paddingString)
        {
            // Null or empty input leaves all four sides at 0.
            if (!string.IsNullOrEmpty(paddingString))
            {
                // Splits on single spaces and strips "px" from each token, so "4px 8px 2px 6px"
                // gives Top 4, Right 8, Bottom 2, Left 6. The first four tokens are read in that
                // order.
                string[] strings = paddingString.Split(' ');
                m_dTop = double.Parse(strings[0].Replace("px", string.Empty));
                m_dRight = double.Parse(strings[1].Replace("px", string.Empty));
                m_dBottom = double.Parse(strings[2].Replace("px", string.Empty));
                m_dLeft = double.Parse(strings[3].Replace("px", string.Empty));
            }
        }
        
        public double Top
        {
            get { return m_dTop; }
        }
        
        public double Left
        {
            get { return m_dLeft; }
        }

        public double Right
        {
            get { return m_dRight; }
        }
        
        public double Bottom
        {
            get { return m_dBottom; }
        }
    }
}
