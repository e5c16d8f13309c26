/*
 * Marker aspect that derives from IgnoreAspectAttribute, so the interceptor treats it like that
 * attribute and skips boundary and exception aspects.
 */
using System;

namespace Privitix.Aspects
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Interface)]
    public class IgnoreMethodInterceptionAspectAttribute : IgnoreMethodLevelAspectAttribute
    {
        public IgnoreMethodInterceptionAspectAttribute()
        {
        }
    }
}
