using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using NLog;
using Privitix.Adapters.Castle.Ioc;
using Privitix.Adapters.Castle.Ioc.FactoryComponentSelectors;
using Privitix.Ioc;
using Privitix.Ioc.FactoryComponentSelectors;

namespace Privitix.IocSetup
{
    /// <summary>
    /// Builds the application's IoC container: a Castle Windsor container behind
    /// CastleIocContainerAdapter, filled by every IIocInstaller found in the DLLs of the
    /// application's base folder (as TypeManager finds the loadables there).
    /// </summary>
    public static class CastleIocContainerSetup
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Creates the container and runs the installers on it, in the order of their DLL file
        /// names and type names. An installer that throws stops the bootstrap.
        /// </summary>
        public static IIocContainer BootstrapContainer()
        {
            CastleIocContainerAdapter container = new CastleIocContainerAdapter();
            try
            {
                // Factories registered with FactoryComponentSelectorByName (e.g. ILoadableFactory)
                // get the selector that Castle can use.
                container.Register<FactoryComponentSelectorByName, CastleFactoryComponentSelectorByName>(LifeStyle.Transient);

                // The installers read nothing from the configuration store, so none is given.
                IIocConfigurationStore configurationStore = null;
                foreach (Type typeInstaller in m_FindInstallerTypes(AppDomain.CurrentDomain.BaseDirectory))
                {
                    m_nlog.Info("Running IoC installer {0}", typeInstaller.FullName);
                    IIocInstaller installer = (IIocInstaller)Activator.CreateInstance(typeInstaller);
                    installer.Install(container, configurationStore);
                }
            }
            catch
            {
                container.Dispose();
                throw;
            }
            return container;
        }

        /// <summary>
        /// Disposes a container made by BootstrapContainer, with every component it holds.
        /// </summary>
        public static void DisposeContainer(IIocContainer container)
        {
            IDisposable disposable = container as IDisposable;
            if (disposable != null)
                disposable.Dispose();
        }

        /// <summary>
        /// Non-abstract IIocInstaller classes with a public parameterless constructor in the DLLs
        /// directly in strPath. A DLL that cannot be loaded is logged and skipped.
        /// </summary>
        private static List<Type> m_FindInstallerTypes(string strPath)
        {
            List<Type> lstInstallerTypes = new List<Type>();
            string[] arrDllFileNames = System.IO.Directory.GetFiles(strPath, "*.dll");
            Array.Sort(arrDllFileNames, StringComparer.OrdinalIgnoreCase);
            foreach (string strDllFileName in arrDllFileNames)
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(strDllFileName).GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // The types that did load are still looked at.
                    m_nlog.Error("Not all types of {0} could be loaded: {1}", strDllFileName, e.LoaderExceptions.Length > 0 ? e.LoaderExceptions[0].Message : e.Message);
                    types = e.Types;
                }
                catch (Exception e)
                {
                    m_nlog.Debug("Skips {0} when looking for IoC installers: {1}", strDllFileName, e.Message);
                    continue;
                }

                List<Type> lstFound = new List<Type>();
                foreach (Type type in types)
                {
                    if (type != null && type.IsClass && !type.IsAbstract
                        && typeof(IIocInstaller).IsAssignableFrom(type)
                        && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        lstFound.Add(type);
                    }
                }
                lstFound.Sort(delegate(Type a, Type b) { return string.CompareOrdinal(a.FullName, b.FullName); });
                lstInstallerTypes.AddRange(lstFound);
            }
            return lstInstallerTypes;
        }
    }
}
