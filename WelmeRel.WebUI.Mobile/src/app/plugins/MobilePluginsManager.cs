/*
 * Builds a map from each mobile plugin's name, with its first letter lowercased, to the IDs of the
 * applications where the session's user may use it. Only the user's vehicle tracker applications
 * are scanned. For each one, the session's ApplicationID is switched to that application so the
 * "_UsePlugin" check is made in its context. The original ApplicationID is put back before the map
 * is returned.
 */
using System.Collections.Generic;
using Privitix;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Functional.Linq;
using Privitix.Web.Script.Plugin;

namespace WelmeRel.WebUI.Mobile.app.plugins
{
    public static class MobilePluginsManager
    {
        public static Dictionary<string, List<int>> FindMobilePlugins(Session session)
        {
            var appPlugins = new Dictionary<string, List<int>>();
            var apps = from apps2 in new ApplicationReader().GetApplicationsByUserWithPrivileges(session.UserID)
                       where apps2.BOType == "WelmeRel.VehicleTracker.VehicleTrackerApplication"
                       select apps2;
            // Kept so the caller's session ends with the application it came in with.
            var original = session.ApplicationID;

            foreach (var a in apps)
            {
                // The authorization reader is given the session, so it must point at the
                // application whose plugins are being checked.
                session.ApplicationID = a.ID;
                var plugins = new ScriptPluginReader().GetByApplication(a.ID).ToList();
				var authorizedPlugins = new AuthorizedReader<IBORepresentation>().Read(plugins, session, "_UsePlugin").ToList();
                foreach (var plugin in authorizedPlugins)
                {
                    var p = plugin as ScriptPluginBag;
                    if (p != null && p.IsMobilePlugin)
                    {
                        // Lowercasing the first letter turns "Fleet" into "fleet", and that name
                        // becomes the key.
                        var pluginName = char.ToLowerInvariant(p.Name[0]) + p.Name.Substring(1);
                        // The first application creates the list and later ones append to it. A
                        // plugin allowed in applications 3 and 7 ends up as "fleet" mapped to [3,
                        // 7].
                        if (!appPlugins.Any(x => x.Key == pluginName))
                        {
                            appPlugins.Add(pluginName, new List<int> { a.ID });
                        }
                        else
                        {
                            appPlugins[pluginName].Add(a.ID);
                        }
                    }
                }
            }

            session.ApplicationID = original;
            return appPlugins;
        }
    }
}
