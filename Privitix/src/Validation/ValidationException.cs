/*
 * Exception that carries the validation errors which caused it, as a settable sequence.
 */
using System;
using System.Collections.Generic;

namespace Privitix.Validation
{
    public class ValidationException : Exception
    {
        #region Construct
        /// <summary>
        /// The sequence is stored as given rather than copied into a list. A lazy sequence, such as
        /// the one Validator.Validate returns, reruns the validation each time ValidationErrors is
        /// enumerated.
        /// </summary>
        public ValidationException(IEnumerable<ValidationError> validationErrors)
        {
            m_validationErrors = validationErrors;
        }
        #endregion

        #region ValidationErrors
        private IEnumerable<ValidationError> m_validationErrors;
        public IEnumerable<ValidationError> ValidationErrors
        {
            get
            {
                return m_validationErrors;
            }
            set
            {
                m_validationErrors = value;
            }
        }
        #endregion
    }
}
