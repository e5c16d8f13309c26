/*
 * Adds the failure and a free State slot to the call data; the interceptor sets Exception in its
 * catch, and LogAttribute keeps its start time in State.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Privitix.Aspects
{
    public class MethodExecutionArgs : MethodArgs
    {
        public Exception Exception { get; protected internal set; }
        public object State { get; set; }

        public MethodExecutionArgs(MethodInfo method, object target, Type targetType, MethodInfo targetMethod, IList<object> arguments)
            : base(method, target, targetType, targetMethod, arguments)
        {
        }
    }
}
