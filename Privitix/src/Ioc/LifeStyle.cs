using System;

namespace Privitix.Ioc
{
    /// <summary>
    /// Undefined is 0, so it is the default when no lifestyle is set.
    /// </summary>
    public enum LifeStyle
    {
        /// <summary>
        /// LifeStyle is undefined
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// Single LifeStyle
        /// </summary>
        Singleton = 1,
        /// <summary>
        /// Thread LifeStyle
        /// </summary>
        Thread = 2,               
        /// <summary>
        /// Transient LifeStyle
        /// </summary>
        Transient = 3,                     
        /// <summary>
        /// One instance for the lifetime of the application, the same as Singleton
        /// </summary>
        Application = Singleton,
    }
}
