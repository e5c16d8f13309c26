/*
 * Carries one validation finding: a message that doubles as a localization key, a severity, an
 * optional property name and error code, and optional template resolvers that fill in the
 * localized text. The shorter constructors fill missing parts with Severity.Error and null or
 * empty values. Equality depends on Message and Severity alone.
 */
using System;
using System.Collections.Generic;
using Privitix;
using Privitix.Text;
using Privitix.Localization;

namespace Privitix.Validation
{
    [Serializable]
    public class ValidationError
    {
        #region Constructors
        public ValidationError(string strMessage, Severity severity, IEnumerable<ITemplateResolver> resolvableArgs, string strPropertyName)
        {
            m_strMessage = strMessage;
            m_severity = severity;
            m_customArgs = resolvableArgs;
            m_strPropertyName = strPropertyName;
        }

        public ValidationError(string strMessage, Severity severity, IEnumerable<ITemplateResolver> resolvableArgs) : this(strMessage, severity, resolvableArgs, null)
        {
        }

        /// <summary>
        /// Leaves PropertyName null, whereas the single-argument constructor below sets it to
        /// String.Empty.
        /// </summary>
        public ValidationError(string strMessage, Severity severity) : this (strMessage, severity, null)
        {
        }

        public ValidationError() : this(String.Empty, Severity.Error)
        {
        }

        public ValidationError(string strMessage, string strPropertyName) : this(strMessage, Severity.Error, null, strPropertyName)
        {
        }

        public ValidationError(string strMessage) : this(strMessage, Severity.Error, null, String.Empty)
        {
        }
        #endregion

        #region Message
        private String m_strMessage;
        public virtual String Message
        {
            get
            {
                return m_strMessage;
            }
            set
            {
                m_strMessage = value;
            }
        }
        #endregion

        #region Severity
        private Severity m_severity;
        public virtual Severity Severity
        {
            get
            {
                return m_severity;
            }
            set
            {
                m_severity = value;
            }
        }
        #endregion

        #region PropertyName
        private String m_strPropertyName;
        public virtual String PropertyName
        {
            get
            {
                return m_strPropertyName;
            }
            set
            {
                m_strPropertyName = value;
            }
        }
        #endregion

        #region ErrorCode
        /// <summary>
        /// No constructor sets ErrorCode, so it stays 0 unless assigned, and it plays no part in
        /// equality.
        /// </summary>
        public int ErrorCode { get; set; }
        #endregion

        #region ResolvableArgs
        /// <summary>
        /// Resolvers are left out of serialization. A deserialized error therefore has
        /// ResolvableArguments null, and ToString(language, module) returns the looked-up text
        /// unresolved.
        /// </summary>
        [NonSerializedAttribute]
        private IEnumerable<ITemplateResolver> m_customArgs;
        public IEnumerable<ITemplateResolver> ResolvableArguments
        {
            get
            {
                return m_customArgs;
            }
            set
            {
                m_customArgs = value;
            }
        }
        #endregion

        #region Equals
        /// <summary>
        /// Two errors count as equal when their hash codes match, so PropertyName, ErrorCode and
        /// the resolvers are ignored. Any object whose GetHashCode returns the same value also
        /// compares equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool bRetVal = false;
            if (obj != null)
            {
                bRetVal = obj.GetHashCode().Equals(GetHashCode());
            }
            return bRetVal;
        }
        #endregion

        #region GetHashCode
        public override int GetHashCode()
        {
            // Requires a non-null Message, which both GetHashCode and Equals dereference.
            return Message.GetHashCode() ^ Severity.GetHashCode();
        }

        #endregion
        #region ToString
        public virtual String ToString(Language language, String strModuleName)
        {
            // Message is used as the key into the module's Server texts for the given language.
            String strStr = language[strModuleName].Server[Message];


            if (ResolvableArguments != null)
            {
                strStr = language.Resolve(strStr, ResolvableArguments, strModuleName);
            }
            return strStr;
        }

        /// <summary>
        /// Returns the raw message key with no localization.
        /// </summary>
        public override string ToString()
        {
            return this.Message;
        }
        #endregion
    }
}
