/*
 * Logs intercepted calls through an NLog logger named after the target type's full name. OnEntry
 * writes the method name at Debug and the arguments at Trace, then stores the start time in
 * args.State. OnSuccess and OnException read that time back to report elapsed milliseconds.
 */
using System;
using System.Globalization;
using Privitix.Aspects;
using Privitix.Functional.Linq;
using NLog;

namespace Privitix.Logging
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Interface)]
    public sealed class LogAttribute : OnMethodBoundaryAspectAttribute
    {
        public override void OnEntry(MethodExecutionArgs args)
        {
            var logger = GetLogger(args);
            if (logger == null)
                return;

            if (logger.IsDebugEnabled)
            {
                logger.Debug(CultureInfo.InvariantCulture, "Entering method {0}.{1}", args.TargetType.Name, args.TargetMethod.Name);
            }

            if (logger.IsTraceEnabled)
            {
                // Each argument is paired by index with the target method's ParameterInfo, whose
                // text is written before the value.
                if (args.Arguments != null && args.Arguments.Count > 0)
                {
                    var parameters = args.TargetMethod.GetParameters();
                    logger.Trace(
                        CultureInfo.InvariantCulture,
                        "Parameters: {0}",
                        string.Join(", ",
                            args.Arguments.Select((arg, idx) => string.Format(CultureInfo.InvariantCulture, "({0} = {1})", parameters[idx], arg)).ToArray()
                            )
                        );
                }
                else
                {
                    logger.Trace("Parameters: (none)");
                }
            }

            // Set whatever the log levels are, so timing works even when only Error is enabled.
            args.State = DateTime.Now;
        }

        public override void OnSuccess(MethodExecutionArgs args)
        {
	        var logger = GetLogger(args);
            if (logger == null)
                return;

            if (logger.IsDebugEnabled)
            {
                var now = DateTime.Now;
                // Elapsed time is formatted with "#0", so 12.6 ms prints as " (13ms)"; a null
                // State prints nothing.
                logger.Debug(CultureInfo.InvariantCulture, "Exiting method {0}.{1} {2}", args.TargetType.Name, args.TargetMethod.Name,
                    (args.State != null ? (now - (DateTime) args.State).TotalMilliseconds.ToString(" (#0ms)", CultureInfo.InvariantCulture) : string.Empty)
                    );
            }

            // Void methods log no return line, and a null result prints as "(null)".
            if (logger.IsTraceEnabled && args.TargetMethod.ReturnType != typeof(void))
            {
                logger.Trace(CultureInfo.InvariantCulture, "Returns: {0}", (args.ReturnValue != null) ? args.ReturnValue.ToString() : "(null)");
            }
        }

        /// <summary>
        /// Reached through the interceptor's exception list because this class is also an
        /// OnExceptionAspectAttribute; OnSuccess is skipped for a failed call, so the timing
        /// appears here instead.
        /// </summary>
        public override void OnException(MethodExecutionArgs args)
        {
	        var logger = GetLogger(args);
            if (logger == null)
                return;

            if (logger.IsErrorEnabled)
            {
                var now = DateTime.Now;
                logger.ErrorException(string.Format(
                    CultureInfo.InvariantCulture,
                    "Error in method {0}.{1} {2}",
                    args.TargetType.Name,
                    args.TargetMethod.Name,
                    (args.State != null ? (now - (DateTime)args.State).TotalMilliseconds.ToString(" (#0ms)", CultureInfo.InvariantCulture) : string.Empty)
                    ), args.Exception);
            }
        }

        /// <summary>
        /// The logger is looked up again on each hook, not cached.
        /// </summary>
        private static Logger GetLogger(MethodArgs args)
        {
            return LogManager.GetLogger(args.TargetType.FullName);
        }
    }
}
