/*
 * Finds each type the TypeCollection lists under the LocalizationSettingsPlugin base type, loads
 * it and yields the instance lazily, so loading happens as the caller enumerates. A type that
 * throws while loading is logged and skipped. A type that loads as something other than a
 * LocalizationSettingsPlugin is skipped silently.
 */
using System;
using System.Collections.Generic;
using Privitix.Reflection;
using Privitix.DAO;
using Privitix.Directory;

namespace WelmeRel.Online.PluginableSettings
{
    [BaseType]
    public abstract class LocalizationSettingsPlugin : SettingsPlugin
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public static IEnumerable<LocalizationSettingsPlugin> GetPlugins()
        {
            TypeCollection types = new TypeCollection();
            types.LoadByBaseType(typeof(LocalizationSettingsPlugin));

            foreach (LoadableType lt in types)
            {
                LocalizationSettingsPlugin loadedPlugin = null;

                try
                {
                    loadedPlugin = TypeManager.Load(lt) as LocalizationSettingsPlugin;
                }
                catch (Exception e)
                {
                    m_nlog.ErrorException(String.Format("Failed loading Localization Settings for {0} plugin", lt.TypeName), e);
                }

                if (loadedPlugin != null)
                {
                    yield return loadedPlugin;
                }
            }
        }
    }
}
