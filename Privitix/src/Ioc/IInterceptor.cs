/*
 * An interceptor receives each intercepted call as an invocation. The invocation exposes the
 * called method, the target and its type, the argument list, a settable return value, and Proceed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Privitix.Ioc
{
    public interface IInterceptedInvocation
    {
        MethodInfo Method { get; }
        object Target { get; }
        Type TargetType { get; }
        MethodInfo TargetMethod { get; }
        IList<object> Arguments { get; }
        /// <summary>
        /// Settable, so an interceptor can replace the value the invocation carries as its result.
        /// </summary>
        object ReturnValue { get; set; }
        void Proceed();
    }


    public interface IInterceptor
    {
        void Intercept(IInterceptedInvocation invocation);
    }
}
