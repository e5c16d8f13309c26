/*
 * Marker the interceptor checks to skip boundary aspects; through its bases
 * IgnoreOnExceptionAspectAttribute and IgnoreAspectAttribute it also skips exception aspects.
 */
using System;

namespace Privitix.Aspects
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Interface)]
    public class IgnoreOnMethodBoundaryAspectAttribute : IgnoreOnExceptionAspectAttribute
    {
        public IgnoreOnMethodBoundaryAspectAttribute()
        {
        }
    }
}
