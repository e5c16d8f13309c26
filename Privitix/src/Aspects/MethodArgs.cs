/*
 * Holds what an aspect can see about one intercepted call: the called and target methods, the
 * target object and type, and the argument list. It also holds a ReturnValue that the interceptor
 * fills only after the call succeeds.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Privitix.Aspects
{
    public abstract class MethodArgs
    {
        public MethodInfo Method { get; private set; }
        public object Target { get; private set; }
        public Type TargetType { get; private set; }
		public MethodInfo TargetMethod { get; private set; }

	    public IList<object> Arguments { get; private set; }
        public object ReturnValue { get; set; }

        protected MethodArgs(MethodInfo method, object target, Type targetType, MethodInfo targetMethod, IList<object> arguments)
        {
            Method = method;
            Target = target;
            TargetType = targetType;
	        TargetMethod = targetMethod;
            Arguments = arguments;
        }
    }
}
