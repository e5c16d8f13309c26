/*
 * Base for aspects with entry, success and exit hooks; as an OnExceptionAspectAttribute it also
 * receives OnException when the call fails.
 */
using System;

namespace Privitix.Aspects
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Interface)]
    public abstract class OnMethodBoundaryAspectAttribute : OnExceptionAspectAttribute
    {
        public virtual void OnEntry(MethodExecutionArgs args) {}
        public virtual void OnSuccess(MethodExecutionArgs args) {}
        public virtual void OnExit(MethodExecutionArgs args) {}
    }
}
