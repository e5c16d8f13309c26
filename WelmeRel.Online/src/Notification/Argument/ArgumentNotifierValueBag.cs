namespace WelmeRel.Online.Notification.Argument
{
    /// <summary>
    /// Holds an event argument value that is fetched from an ArgumentNotifier object.
    /// </summary>
    public class ArgumentNotifierValueBag
    {  
        /// <summary>
        /// Immutable once built: values are set only in the constructor.
        /// </summary>
        private int m_iArgumentNotifierID;        
        private string m_strValue;
        private string m_strSIValue;

        public ArgumentNotifierValueBag(int iArgumentNotifierID, string strValue, string strSIValue)
        {
            m_iArgumentNotifierID = iArgumentNotifierID;
            // Value is the locale-formatted result and SIValue the unit-independent one; either
            // may be null.
            m_strValue = strValue;
            m_strSIValue = strSIValue;
        }

        /// <summary>
        /// Gets the ID of the issuing ArgumentNotifier.
        /// </summary>
        public int ArgumentNotifierID
        {
            get { return m_iArgumentNotifierID; }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public string Value
        {
            get { return m_strValue; }
        }

        /// <summary>
        /// Gets the value (SI-unit)
        /// </summary>
        public string SIValue
        {
            get { return m_strSIValue; }
        }
    }
}
