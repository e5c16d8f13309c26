using System;
using System.Collections.Generic;
using Privitix.Reflection;

namespace WelmeRel.Online
{
    /// <summary>
    /// Serves as a base type for initialization procedures wanting to execute specific code when the NMEA service is initialized. The initalize method will be called before system has started
    /// </summary>
    [BaseType(Description = "Base Type for initializations needed at NMEA Service application start")]
    public abstract class ServiceInitializationProcedure : ILoadable
    {
        #region ILoadable Members

        /// <summary>
        /// Empty virtual hooks, so subclasses only have to implement Initialize.
        /// </summary>
        public virtual void Load(LoadableType loadableType)
        {
        }

        public virtual void Install(LoadableType loadableType)
        {
        }

        public virtual void Upgrade(LoadableType loadableType)
        {
        }

        #endregion ILoadable Members

        #region ILoadable Members

        /// <summary>
        /// This happens before initialize so it's not possible to implement this in the initialize method
        /// </summary>
        public virtual List<Type> Dependencies
        {
            get
            {
                // Null means no dependencies. Subclasses can override this, since it is read
                // before Initialize runs.
                return null;
            }
        }

        #endregion ILoadable Members

        /// <summary>
        /// Called when the NMEA service starts, before the system is running.
        /// </summary>
        public abstract void Initialize();

    }
}
