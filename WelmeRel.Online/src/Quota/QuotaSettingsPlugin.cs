/*
 * Abstract base for quota settings plugins, with a static finder that loads every registered type
 * deriving from it. GetPlugins yields the plugins lazily, one at a time. A type that fails to load
 * is logged and skipped, so one broken plugin does not stop the rest from loading.
 */
using System;
using System.Collections.Generic;
using Privitix.Reflection;
using NLog;

namespace WelmeRel.Online.Quota
{
    [Privitix.Reflection.BaseTypeAttribute]
    public abstract class QuotaSettingsPlugin : WelmeRel.Online.PluginableSettings.SettingsPlugin
    {
        
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public static IEnumerable<QuotaSettingsPlugin> GetPlugins()
        {
            var types = new TypeCollection();
            types.LoadByBaseType(typeof(QuotaSettingsPlugin));

            foreach (LoadableType type in types)
            {
                QuotaSettingsPlugin plugin = null;
                try
                {
                    // If the loaded object is not a QuotaSettingsPlugin, the as cast turns it into
                    // null, and it is skipped without any log entry.
                    plugin = TypeManager.Load(type) as QuotaSettingsPlugin;
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(String.Format("Failed loading Quota Settings for {0} plugin", type.TypeName), ex);
                }

                if (plugin != null)
                    yield return plugin;
            }
        }
    }



}
