/*
 * Base for aspects placed on assemblies, classes, constructors, methods and interfaces, which the
 * interceptor gathers for each call.
 */
using System;

namespace Privitix.Aspects
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Interface)]
    public abstract class MethodLevelAspectAttribute : AspectAttribute
    {
        protected MethodLevelAspectAttribute()
        {
        }
    }
}
