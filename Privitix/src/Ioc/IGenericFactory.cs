using System;

namespace Privitix.Ioc
{
    /// <summary>
    /// Generic factory creating and releasing services
    /// </summary>
    public interface IGenericFactory : IDisposable
    {
        /// <summary>
        /// Every created instance should go back through Release.
        /// </summary>
        TService Create<TService>() where TService : class;
        TService Create<TService>(ComponentNameWrapper componentName) where TService : class;
        void Release<TService>(TService instance) where TService : class;
    }
}
