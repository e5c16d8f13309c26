using System;

namespace Privitix.Localization
{
    /// <summary>
    /// A converted value with its unit and the format string used to display it.
    /// </summary>
    public struct Measure
    {
        #region fields
        private Unit m_Unit;
        private Double m_dblValue;
        private string m_strFormat;
        #endregion
        #region properties
        #region constructors
        /// <summary>
        /// Initializes a new instance of the Measure class.
        /// </summary>
        /// <param name="value">The value of the Quantity</param>
        /// <param name="unit">The Unit of the measurement</param>
        /// <param name="strFormat">The format string to be applied for the quantity</param>
        public Measure(double value, Unit unit, string strFormat)
        {
            m_dblValue = value;
            m_Unit = unit;
            // A missing format becomes "G", the general numeric format.
            m_strFormat = string.IsNullOrEmpty(strFormat) ? "G" :  strFormat;
        }
        #endregion
        public Unit Unit
        {
            get
            {
                return m_Unit;
            }
        }

        public Double Value
        {
            get
            {
                return m_dblValue;
            }
        }

        public string FormatString
        {
            get
            {
                return m_strFormat;
            }
        }
        #endregion
        #region overrrides
        public override string ToString()
        {
            // The default Measure has no unit, so the unit must not be null here.
            return string.Format("{0} {1}", Value, Unit.Symbol);
        }
        #endregion
    }
}
