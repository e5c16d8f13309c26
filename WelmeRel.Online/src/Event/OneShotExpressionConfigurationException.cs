using System;

namespace WelmeRel.Online.Event
{
    /// <summary>
    /// Exception for incorrect 1-shot expression's configuration
    /// </summary>
    public class OneShotExpressionConfigurationException : EventException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public OneShotExpressionConfigurationException(string strMessage)
            : base(strMessage)
        {        }

        /// <summary>
        /// Constructor
        /// </summary>
        public OneShotExpressionConfigurationException(string strMessage, string strLangKey)
            : base(strMessage, strLangKey)
        {        }

        /// <summary>
        /// Constructor
        /// </summary>
        public OneShotExpressionConfigurationException(string strMessage, Exception innerException)
            : base(strMessage, innerException)
        {        }
    }
}
