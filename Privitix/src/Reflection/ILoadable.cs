using System;
using System.Collections.Generic;
using Privitix.Ioc;

namespace Privitix.Reflection
{
    /// <summary>
    /// An object that can be extended.
    /// </summary>
    public interface IExtensible
    {
        /// <summary>
        /// Re-declares object.GetType on the interface.
        /// </summary>
        Type GetType();
    }

    /// <summary>
    /// A module that can be loaded, installed and upgraded.
    /// </summary>
    public interface ILoadable
    {
        /// <summary>
        /// Load, Install and Upgrade each take the loadable type.
        /// </summary>
        void Load(LoadableType loadableType);

        void Install(LoadableType loadableType);

        void Upgrade(LoadableType loadableType);

        /// <summary>
        /// Types this module depends on.
        /// </summary>
        List<Type> Dependencies
        {
            get;
        }
    }

    /// <summary>
    /// Extra settings of a loadable module.
    /// </summary>
    public interface ILoadableExtras
    {
        /// <summary>
        /// Whether Upgrade handles its own transaction.
        /// </summary>
        TransactionMode UpgradeTransactionMode
        {
            get;
        }
    }

    /// <summary>
    /// Creates and releases loadable modules.
    /// </summary>
    public interface ILoadableFactory : IDisposable
    {
        /// <summary>
        /// Creates one loadable or many by component name. Every instance goes back through
        /// Release.
        /// </summary>
        ILoadable Create(ComponentNameWrapper typeName);

        IEnumerable<ILoadable> Create(IEnumerable<ComponentNameWrapper> arrTypeNames);

        void Release(ILoadable instance);

        void Release(IEnumerable<ILoadable> arrInstances);
    }

    public enum TransactionMode
    {
        /// <summary>
        /// Auto is 0, so it is the default.
        /// </summary>
        Auto = 0,
        Manual = 1
    }
}
