/*
 * Loader hook that does nothing on load and, on install or upgrade from an old version at or below
 * a fixed threshold, loads every language read by LanguageReader into its own LanguageWriter and
 * calls UpdateTemplate(true) on each.
 */
using System;
using System.Collections.Generic;

using Privitix.Reflection;

namespace Privitix.Localization
{
    /// <summary>
    /// Loadable for the Localization module accessable by the loader.
    /// </summary>
    [Loadable(Installable = true)]
    public class LanguageActivator : ILoadable
    {
        #region ILoadable Members
        public void Load(LoadableType loadableType)
        {

        }
        public void Install(LoadableType loadableType)
        {
	        m_InstallAndUpgrade(loadableType);
        }

        public void Upgrade(LoadableType loadableType)
        {
	        m_InstallAndUpgrade(loadableType);
        }

        private void m_InstallAndUpgrade(LoadableType loadableType)
        {
            if (new Version(loadableType.OldVersion) <= new Version("4.0.0.2942"))
            {
                List<LanguageEntry> lstLanguageEntries = new List<LanguageEntry>(new LanguageReader().GetLanguages());

                foreach (LanguageEntry langEntry in lstLanguageEntries)
                {
                    LanguageWriter writer = new LanguageWriter();
                    writer.LoadByID(langEntry.ID);
                    writer.UpdateTemplate(true);
                }
            }
        }

        /// <summary>
        /// List of dependencies.
        /// </summary>
        public List<Type> Dependencies
        {
            get
            {
                // Returns a new empty list on every get, so no dependencies are declared and
                // callers never share one list.
                return new List<Type>();
            }
        }
        #endregion
    }
}
