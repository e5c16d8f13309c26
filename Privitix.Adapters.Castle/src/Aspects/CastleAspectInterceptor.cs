/*
 * Lets Castle DynamicProxy drive the base aspect interceptor by wrapping each Castle invocation in
 * an adapter before handing it over.
 */
using Castle.DynamicProxy;
using Privitix.Adapters.Castle.Ioc;
using Privitix.Aspects;

namespace Privitix.Adapters.Castle.Aspects
{
    public class CastleAspectInterceptor: AspectInterceptor, IInterceptor
    {
       
        public void Intercept(IInvocation invocation)
        {
            base.Intercept(new CastleInterceptedInvocationAdapter(invocation));
        }
    }
}
