using Castle.DynamicProxy;

namespace Privitix.Adapters.Castle.Ioc
{
    /// <summary>
    /// Lets a framework interceptor (Privitix.Ioc.IInterceptor) run as a Castle DynamicProxy
    /// interceptor.
    /// </summary>
    public class CastleInterceptorAdapter : IInterceptor
    {
        private readonly Privitix.Ioc.IInterceptor m_interceptor;

        public CastleInterceptorAdapter(Privitix.Ioc.IInterceptor interceptor)
        {
            m_interceptor = interceptor;
        }

        public void Intercept(IInvocation invocation)
        {
            m_interceptor.Intercept(new CastleInterceptedInvocationAdapter(invocation));
        }
    }

    /// <summary>
    /// The same, for an interceptor type that Windsor creates with its lifestyle: each adapter
    /// instance owns one TInterceptor.
    /// </summary>
    public class CastleInterceptorAdapter<TInterceptor> : CastleInterceptorAdapter
        where TInterceptor : Privitix.Ioc.IInterceptor, new()
    {
        public CastleInterceptorAdapter()
            : base(new TInterceptor())
        {
        }
    }
}
