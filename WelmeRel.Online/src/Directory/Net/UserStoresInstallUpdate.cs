using Privitix.IO;
using System;
using System.Collections.Generic;
using Privitix.Geo;
using Privitix.Message;
using Privitix.ObjectEvent;
using Privitix.Reflection;
using NLog;

namespace WelmeRel.Online.Directory.Net
{
    /// <summary>
    /// Handels install/upgrade of namespaces and UDT data stores from 
    /// an InstallDb or WelmeRelSetup execution.
    /// </summary>
    [Loadable(Description = "Install/Update Use Data store using the loadable framework", Installable = true)]
    public class UserStoresInstallUpdate : ILoadable
    {
        #region ILoadable

        /// <summary>
        /// This method is called when one of the classes that depend on
        /// this class has been loaded.
        /// The event semanticis for the 'events' fired from the
        /// classes are based on the Loadable state.
        /// Loaded        --> When this class is loaded
        /// Dependencies  --> When one or more dependencies has been loaded
        /// Installed     --> When Installed == true and LoadableType is installed
        /// Upgraded      --> When Upgradable == true and LoadableType is upgraded
        /// </summary>
        /// <param name="loadableType">The LoadableType that was used when loading this object.</param>
        public void Load(LoadableType loadableType)
        {
            // Everything handled by install and upgrade.
        }

        /// <summary>
        /// Installs the module based on the loaded LoadableType
        /// </summary>
        /// <param name="loadableType">The LoadableType that was used when loading this object.</param>
        public void Install(LoadableType loadableType)
        {
            m_doUpgrade(new Version("0.0.0.0"), new Version(loadableType.Version));
        }

        /// <summary>
        /// Triggered when this loadable is Upgradeable and the loadable type has detected a new version.
        /// </summary>
        /// <param name="loadableType">The LoadableType that was used when loading this object.</param>
        public void Upgrade(LoadableType loadableType)
        {
            m_doUpgrade(new Version(loadableType.OldVersion), new Version(loadableType.Version));
        }

        /// <summary>
        /// Returns a list of types that this object requires for stable execution.
        /// Returns null, no dependencies.
        /// </summary>
        public List<Type> Dependencies {
            get { return null; }
        }

        #endregion

        #region Upgrade

        private void m_doUpgrade(Version oldVersion, Version newVersion)
        {
            // Installs and upgrades from versions before 4.0.0.3676 register the subscriber for
            // user Removing and Update events. Later upgrades skip this, so the subscriptions are
            // not added twice.
            if (oldVersion < new Version("4.0.0.3676"))
            {
                var objectEventManager = new ObjectEventManager();
                objectEventManager.Subscribe(0, typeof(GateUser), 0, typeof(UserDynamicDataStoreSubscriber), "Removing");
                objectEventManager.Subscribe(0, typeof(GateUser), 0, typeof(UserDynamicDataStoreSubscriber), "Update");
            }
        }

        #endregion
    }
}
