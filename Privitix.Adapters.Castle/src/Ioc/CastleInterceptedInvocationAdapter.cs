/*
 * Wraps a Castle DynamicProxy invocation so that framework interceptors can read and change an
 * intercepted call through IInterceptedInvocation. Each member forwards straight to the wrapped
 * invocation and the adapter keeps no state of its own, so every read or write acts on Castle's
 * invocation at once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Castle.DynamicProxy;
using Privitix.Ioc;

namespace Privitix.Adapters.Castle.Ioc
{
    /// <summary>
    /// Shows a Castle DynamicProxy invocation as the framework's IInterceptedInvocation.
    /// Arguments is the invocation's own argument array, so a change to it reaches the target.
    /// </summary>
    public class CastleInterceptedInvocationAdapter : IInterceptedInvocation
    {
        private readonly IInvocation m_invocation;

        public CastleInterceptedInvocationAdapter(IInvocation invocation)
        {
            m_invocation = invocation;
        }

        public MethodInfo Method
        {
            get { return m_invocation.Method; }
        }

        public object Target
        {
            get { return m_invocation.InvocationTarget; }
        }

        public Type TargetType
        {
            get { return m_invocation.TargetType; }
        }

        public MethodInfo TargetMethod
        {
            get { return m_invocation.MethodInvocationTarget; }
        }

        public IList<object> Arguments
        {
            get { return m_invocation.Arguments; }
        }

        public object ReturnValue
        {
            get { return m_invocation.ReturnValue; }
            // A value set here, before or instead of Proceed, is what the proxy's caller receives.
            set { m_invocation.ReturnValue = value; }
        }

        public void Proceed()
        {
            // Runs the next interceptor or, after the last one, the target method, so an
            // interceptor that never calls Proceed keeps the target from running.
            m_invocation.Proceed();
        }
    }
}
