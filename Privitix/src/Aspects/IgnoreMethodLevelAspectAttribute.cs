/*
 * Marker for method-level targets; as an IgnoreAspectAttribute it makes the interceptor skip
 * boundary and exception aspects.
 */
using System;

namespace Privitix.Aspects
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Interface)]
    public class IgnoreMethodLevelAspectAttribute : IgnoreAspectAttribute
    {
        public IgnoreMethodLevelAspectAttribute()
        {
        }
    }
}
