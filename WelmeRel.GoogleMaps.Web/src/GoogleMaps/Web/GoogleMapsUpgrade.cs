/*
 * Moves a site from the built-in map to the Google Maps map plugin when the loader installs or
 * upgrades this component. Install and Upgrade both run m_Upgrade. It first strips the built-in
 * Google control from the admin layout file. It then gives each role tag found through the
 * native-map privilege the plugin privilege, restricted to the Google Maps plugin, covering both
 * ordinary applications and templates of one application type. Finally it deletes the native
 * privilege. Load does nothing.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using NLog;

using Privitix.Configuration;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Reflection;
using Privitix.Web.Script.Plugin;

namespace WelmeRel.GoogleMaps.Web
{
    [Loadable(Installable = true, Description = "Installs Google Maps v3 and upgrades from v2")]
    public class GoogleMapsUpgrade : ILoadable
    {
        #region Implementation of ILoadable
        /// <summary>
        /// Nothing happens at load time; all work is done in Install or Upgrade.
        /// </summary>
        public void Load(LoadableType loadableType)
        {
        }
        public void Install(LoadableType loadableType)
        {
            // Install and Upgrade share one path, and m_Upgrade decides from OldVersion whether to
            // act at all.
            m_Upgrade(loadableType);
        }
        public void Upgrade(LoadableType loadableType)
        {
            m_Upgrade(loadableType);
        }
        #endregion

        #region Public Static
        // removes link to the native map in the packaged layout.xml file,
        // so that admins will not be allowed to accidentally remove it
        protected static bool m_PatchLayoutXml()
        {
            try
            {
                var xmlDocument = new XmlDocument();
                // With no resolver, loading the file does not fetch external DTDs or entities it
                // refers to.
                xmlDocument.XmlResolver = null;
                string layoutPath = ServerConfiguration.InstallationRootAbsolutePath + "/IIS/SiteAdmin/Layout.xml";
                xmlDocument.Load(layoutPath);
                var rootXmlElement = xmlDocument.DocumentElement;
                // Selects the Control titled 'Google' inside the Content of the Page titled 'Maps'
                // under the root element; with several matches only the first is removed.
                const string xpath = "Pages/Page[Title='Maps']/Content/Control[Title='Google']";
                var googleV2Content = rootXmlElement.SelectSingleNode(xpath);
                // A missing control only logs a warning and returns false, so a second run after a
                // successful removal does not fail.
                if (googleV2Content is null)
                {
                    m_nlog.Warn("Google Maps upgrade: native Google Maps v2 control not found in SiteAdmin/Layout.xml??");
                }
                else
                {
                    // remove it
                    googleV2Content.ParentNode.RemoveChild(googleV2Content);
                    // save
                    xmlDocument.Save(layoutPath);
                    return true;
                }
            }
            catch (Exception e)
            {
                // Any failure in loading, selecting or saving is logged and reported as false
                // instead of thrown, so the caller goes on.
                m_nlog.WarnException("Google Maps upgrade: failed to open or read SiteAdmin/Layout.xml", e);
            }

            return false;
        }
        #endregion

        #region Protected Static
        /// <summary>
        /// Logger named after this class, shared by every instance.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        #endregion

        #region Static Helpers
        protected void m_Upgrade(LoadableType loadableType)
        {
            if (new Version(loadableType.OldVersion) != new Version(0, 0, 0, 0))
                return;
            // The layout file is patched before any privilege check, so it is changed even when
            // the method returns early below or throws for a missing plugin.
            m_PatchLayoutXml();
            var manager = new PrivilegeManager();
            var privilegeNative = manager.GetPrivilege("_UseMapNative");
            var privilegePlugin = manager.GetPrivilege("_UseMapPlugin");
            // An ID of 0 is treated as a privilege that does not exist, and then nothing more is
            // done.
            if (privilegeNative.ID == 0 || privilegePlugin.ID == 0)
                return;

            // Lets get the plugin
            var googleMaps = MapPluginReader.GetMapByName("Google Maps");

            if (googleMaps is null)
            {
                const string errMsg = "Google Maps plugin is not installed (upgrade case)";
                m_nlog.Warn(errMsg);
                // The exception leaves Install or Upgrade, after the layout file has already been
                // saved.
                throw new InvalidOperationException(errMsg);
            }

            var roleTagReader = new RoleTagReader();
            var appReader = new ApplicationReader();

            // Loop through all applications
            foreach (ApplicationBag app in appReader.GetAll(0, -1))
            {
                // Lets get all roletags with the UseMapNative privilege.
                foreach (RoleTag rt in roleTagReader.GetByApplicationExcludingUsers(app.ID))
                {
                    // check privilege
                    if (rt.Privileges.Contains(privilegeNative))
                    {
                        var rtw = new RoleTagWriter();
                        rtw.LoadByID(rt.ID); // to update the restrictions
                        rtw.AddPrivilege(privilegePlugin);
                        // Ties the newly added plugin privilege to the Google Maps plugin object
                        // found above.
                        rtw.AddAccessRestriction(privilegePlugin, googleMaps);
                        rtw.Update();
                    }
                }
            }

            var appTemplateTypeName = "WelmeRel.VehicleTracker.VehicleTrackerApplication";
            // Application templates of this type name get the same role-tag treatment as the
            // applications above.
            foreach (ApplicationBag app in appReader.GetTemplates(appTemplateTypeName))
            {
                // Lets get all roletags with the UseMapNative privilege.
                foreach (RoleTag rt in roleTagReader.GetByApplicationExcludingUsers(app.ID))
                {
                    // check privilege
                    if (rt.Privileges.Contains(privilegeNative))
                    {
                        var rtw = new RoleTagWriter();
                        rtw.LoadByID(rt.ID); // to update the restrictions
                        rtw.AddPrivilege(privilegePlugin);
                        rtw.AddAccessRestriction(privilegePlugin, googleMaps);
                        rtw.Update();
                    }
                }
            }

            // Removal comes last because both loops pick role tags by whether they still hold this
            // privilege.
            manager.Remove(privilegeNative);
        }
        #endregion

        #region Properties
        public List<Type> Dependencies
        {
            // A new empty list on each call, so no dependencies are declared.
            get { return new List<Type>(); }
        }
        #endregion
    }
}
