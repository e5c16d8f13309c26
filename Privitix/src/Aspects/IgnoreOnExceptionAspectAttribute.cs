/*
 * Marker whose presence makes the interceptor skip exception aspects; because its base is
 * IgnoreAspectAttribute, boundary aspects are skipped as well.
 */
using System;

namespace Privitix.Aspects
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Interface)]
    public class IgnoreOnExceptionAspectAttribute : IgnoreMethodLevelAspectAttribute
    {
        public IgnoreOnExceptionAspectAttribute()
        {
        }
    }
}
