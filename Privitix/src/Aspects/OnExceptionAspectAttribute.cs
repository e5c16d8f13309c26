/*
 * Base for aspects whose OnException runs, in reverse gathering order, after an intercepted call
 * fails, with args.Exception already set.
 */
namespace Privitix.Aspects
{
    using System;

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Interface)]
	public abstract class OnExceptionAspectAttribute : MethodLevelAspectAttribute
    {
        public virtual void OnException(MethodExecutionArgs args) {}
    }
}
