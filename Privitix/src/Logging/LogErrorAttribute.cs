/*
 * Logs only failed intercepted calls: it writes the type and method name with the exception at
 * Error level to an NLog logger named after the target type's full name, without timing.
 */
using System;
using System.Globalization;
using Privitix.Aspects;
using NLog;

namespace Privitix.Logging
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Interface)]
    public sealed class LogErrorAttribute : OnExceptionAspectAttribute
    {
        /// <summary>
        /// Runs in the interceptor's catch, so the exception is rethrown after logging.
        /// </summary>
        public override void OnException(MethodExecutionArgs args)
        {
            var logger = GetLogger(args);
            if (logger == null)
                return;

            if (logger.IsErrorEnabled)
            {
                logger.ErrorException(string.Format(
                    CultureInfo.InvariantCulture,
                    "Error in method {0}.{1}",
					args.TargetType.Name,
					args.TargetMethod.Name
                    ), args.Exception);
            }
        }

        private static Logger GetLogger(MethodArgs args)
        {
            return LogManager.GetLogger(args.TargetType.FullName);
        }
    }
}
