/*
 * Lets the user pick an import plugin and shows that plugin's own user control. On first load,
 * every type derived from ImportPluginBase is instantiated, and its Name and ASCX path become an
 * item in a drop-down sorted by name, with a blank entry first. On each postback, and again when
 * the selection changes, the panel is emptied and the control at the selected path is loaded into
 * it.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Web.UI;
using WelmeRel.Import;
using NLog;

namespace WelmeRel.WebControls.Import
{
    public class ImportControl : UserControlBase, ILayoutContent
    {
        #region Controls

        protected DropDownList ddlPlugin;
        protected Panel plugin;

        #endregion

        #region ILayoutContent Members

        /// <summary>
        /// Dynamically added controls are not kept between requests, so a postback rebuilds the
        /// plugin control from the posted selection instead of refilling the list.
        /// </summary>
        public void OnLoaded(bool bIsPostBack)
        {
            if (!bIsPostBack)
            {                
                m_LoadPlugins();
            }
            else
            {
                m_LoadPlugin();
            }
        }

        #endregion

        #region Protected methods

        private void m_LoadPlugins()
        {
            // Reset the item 
            ddlPlugin.Items.Clear();
            // An empty entry which will be default
            ddlPlugin.Items.Add("");

            List<ListItem> lstListItems = new List<ListItem>();

            // Loop through all plugins and load them into the drop down list
            TypeCollection types = new TypeCollection();

            types.LoadByBaseType(typeof(ImportPluginBase));

            // Each item's text is the plugin name and its value is the ASCX virtual path, which
            // m_LoadPlugin later resolves and loads.
            foreach (LoadableType loadableType in types)
            {
                ImportPluginBase importPlugin = (ImportPluginBase)TypeManager.Load(loadableType, false);
                lstListItems.Add(new ListItem(importPlugin.Name, importPlugin.VirtualASCXFilePath));
            }

            // Sort based on plugin names
            lstListItems.Sort((a, b) => string.Compare(a.Text, b.Text, StringComparison.InvariantCultureIgnoreCase));

            ddlPlugin.Items.AddRange(lstListItems.ToArray());
        }

        /// <summary>
        /// Clearing first keeps the selection handler from adding a second control after OnLoaded
        /// has already loaded one in the same postback. Index 0 is the blank entry and -1 means
        /// nothing is selected, so both leave the panel empty.
        /// </summary>
        private void m_LoadPlugin()
        {
            // Remove all previous controls
            plugin.Controls.Clear();

            // If no plugin is selected return
            if (ddlPlugin.SelectedIndex <= 0)
                return;

            string strVirtualPath = ddlPlugin.SelectedValue;

            // Load the control
            string strPath = ResolveUrl(strVirtualPath);
            UserControlBase userControlBase = LoadControl(strPath) as UserControlBase;

            plugin.Controls.Add(userControlBase);
        }

        #endregion

        #region Events

        protected void ddlPlugin_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_LoadPlugin();
        }

        #endregion
    }
}
