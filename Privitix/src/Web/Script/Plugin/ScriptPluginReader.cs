using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Web.Script.Plugin.DAO;

namespace Privitix.Web.Script.Plugin
{
    /// <summary>
    /// Reads the registered script plugins; as IBORepresentationReader it lists the objects of the
    /// _UsePlugin privilege (the plugins that are not map plugins, which MapPluginReader lists).
    /// </summary>
    public class ScriptPluginReader : BOReaderBase, IBORepresentationReader
    {
        #region members and construct

        public ScriptPluginReader()
        {
            base.DaoBaseObject = new ScriptPluginReaderDAO();
        }

        public ScriptPluginReaderDAO DAO { get { return (ScriptPluginReaderDAO)base.DaoBaseObject; } }
        #endregion

        #region methods

        /// <summary>
        /// The application id is not used; every plugin whose category is not "Map" or "Map provider"
        /// is returned with its pages, files and services.
        /// </summary>
        public IEnumerable<IBORepresentation> GetByApplication(int iApplicationID)
        {
            foreach (ScriptPluginBag ag in this.DAO.GetPlugins())
            {
                if (String.Compare(ag.Category, "Map", StringComparison.InvariantCultureIgnoreCase) != 0 &&
                    String.Compare(ag.Category, "Map provider", StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    yield return ag;
                }
            }
        }

        /// <summary>
        /// Every plugin that is not deleted, with its pages, files and services.
        /// </summary>
        public ScriptPluginBag[] GetPlugins()
        {
            return this.DAO.GetPlugins();
        }

        /// <summary>
        /// The plugin by name (ID and name only), or null.
        /// </summary>
        public ScriptPluginBag LoadByName(string strName)
        {
            return this.DAO.LoadByName(strName);
        }

        /// <summary>
        /// The plugins linked to the application in script_plugin_application (ID, name, category).
        /// </summary>
        public IEnumerable<ScriptPluginBag> GetByApplicationOld(int iApplicationID)
        {
            return this.DAO.GetByApplicationOld(iApplicationID);
        }

        /// <summary>
        /// Every plugin (ID, name, category).
        /// </summary>
        public IEnumerable<ScriptPluginBag> GetPluginsOld()
        {
            return this.DAO.GetPluginsOld();
        }
        #endregion
    }
}
