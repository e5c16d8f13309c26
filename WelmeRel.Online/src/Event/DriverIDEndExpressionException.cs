using System;

namespace WelmeRel.Online.Event
{
    /// <summary>
    /// Exception thrown when a driver id end expression causes an exception. 
    /// RuleAutoDisableException will be throw when received. 
    /// </summary>
    public class DriverIDEndExpressionException : EventException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DriverIDEndExpressionException(string strMessage)
            : base(strMessage)
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        public DriverIDEndExpressionException(string strMessage, string strLangKey)
            : base(strMessage, strLangKey)
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        public DriverIDEndExpressionException(string strMessage, Exception innerException)
            : base(strMessage, innerException)
        { }
    }
}
