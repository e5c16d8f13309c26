using System;

namespace Privitix.Aspects
{
    /// <summary>
    /// Base of every aspect attribute; AspectInterceptor collects all attributes of this type
    /// from the assembly, type and method of an intercepted call.
    /// </summary>
    public abstract class AspectAttribute : Attribute
    {
        protected AspectAttribute()
        {
        }
    }
}
