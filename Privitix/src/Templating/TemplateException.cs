/*
 * An exception type for templating errors whose constructors pass their arguments unchanged to the
 * matching Exception constructors.
 */
using System;

namespace Privitix.Templating
{
    public class TemplateException : Exception
    {
        public TemplateException()
            : base()
        {
        }

        public TemplateException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Stores the causing exception as InnerException, so handlers can reach the original
        /// failure.
        /// </summary>
        public TemplateException(string message, Exception inner)
            : base(message, inner)
        { 
        }
    }
}
