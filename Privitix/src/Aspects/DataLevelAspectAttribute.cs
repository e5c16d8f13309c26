/*
 * Base for aspects placed on properties, parameters and return values; the interceptor reads it
 * from method parameters.
 */
using System;

namespace Privitix.Aspects
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public abstract class DataLevelAspectAttribute : AspectAttribute
    {
        protected DataLevelAspectAttribute()
        {
        }
    }
}
