using System;
using System.Collections.Generic;
using Privitix.Reflection;

namespace WelmeRel.Online.Directory.Command
{
    /// <summary>Base class for plugins that clean up data belonging to a removed user.</summary>
    [BaseType(Description = "Plugin for CleanupUserCmdExe.")]
    public abstract class CleanupUserHandler : ILoadable
    {
        /// <summary>
        /// The method run by CleanupUserCmdExe.Commit
        /// </summary>
        public abstract void CleanupUser(int iUserID);

        #region ILoadable Members

        public virtual string Name
        {
            get
            {
                // By default the handler is named after its runtime type.
                return GetType().Name;
            }
        }

        public virtual List<Type> Dependencies
        {
            get
            {
                // No dependencies by default.
                return null;
            }
        }

        public void Install(LoadableType loadableType)
        {
            
        }

        public void Upgrade(LoadableType loadableType)
        {
            
        }

        public void Load(LoadableType loadableType)
        {
           
        }

        #endregion
    }
}
