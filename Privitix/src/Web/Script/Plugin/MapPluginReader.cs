/*
 * Picks map-related plugins out of all script plugins and finds one by name. GetByApplication
 * lazily yields plugins whose category is "Map" or "Map provider", ignoring case. GetMapByName
 * scans that sequence.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Web.Script.Plugin.DAO;

namespace Privitix.Web.Script.Plugin
{
    public class MapPluginReader : BOReaderBase, IBORepresentationReader
    {
        #region members and construct
        
        public MapPluginReader()
        {
            // Must be set before DAO is read, since that property casts this base object back.
            base.DaoBaseObject = new ScriptPluginReaderDAO();
        }

        public ScriptPluginReaderDAO DAO { get { return (ScriptPluginReaderDAO)base.DaoBaseObject; } }
        #endregion

        #region methods

        /// <summary>
        /// The application ID is never used, so every plugin from GetPlugins is checked.
        /// </summary>
        public IEnumerable<IBORepresentation> GetByApplication(int iApplicationID)
        {
            foreach (ScriptPluginBag ag in this.DAO.GetPlugins())
            {
                if (String.Compare(ag.Category, "Map", StringComparison.InvariantCultureIgnoreCase) == 0 ||
                    String.Compare(ag.Category, "Map provider", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    yield return ag;
                }
            }
        }

        public static IBORepresentation GetMapByName(string strName)
        {
            MapPluginReader rdr = new MapPluginReader();

            IBORepresentation currentmap = null;

            foreach (IBORepresentation p in rdr.GetByApplication(0))
            {
                // Case-sensitive match; the first hit wins, and null is returned if none matches.
                if(p.Name == strName)
                {
                    currentmap = p;
                    break;
                }
            }
            return currentmap;
        }
        #endregion
    }
}
