/*
 * Marker aspect whose presence makes the interceptor skip all boundary and exception aspects.
 */
using System;

namespace Privitix.Aspects
{
    [AttributeUsage(AttributeTargets.All)]
    public class IgnoreAspectAttribute : AspectAttribute
    {
        public IgnoreAspectAttribute()
        {
        }
    }
}
