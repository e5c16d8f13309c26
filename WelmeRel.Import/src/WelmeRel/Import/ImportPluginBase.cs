/*
 * An abstract base for import plugins. Each subclass supplies a name and the virtual path of the
 * ASCX control to load for it.
 */
using System;
using Privitix.Reflection;
using Privitix.Reflection.Web;

namespace WelmeRel.Import
{
    /// <summary>
    ///  Implementation of the Import plugin
    /// </summary>
    [BaseType(Description = "Import plugin base class.")]
    public abstract class ImportPluginBase : TypeInstance, ILoadableASCX
    {
        #region public properties
        #region Name

        /// <summary>
        ///  Class Name
        /// </summary>
        public abstract String Name
        {
            get;
        }
        #endregion Name

        #region VirtualASCXFilePath

        /// <summary>
        /// This path is what ILoadableASCX exposes for loading the plugin's user control.
        /// </summary>
        public abstract string VirtualASCXFilePath
        {

            get;
        }
        #endregion VirtualASCXFilePath
        #endregion public properties
    }
}
