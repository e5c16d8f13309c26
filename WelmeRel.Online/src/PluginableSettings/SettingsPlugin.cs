using System;
using System.Runtime.Serialization.Formatters.Binary;

using Privitix.Directory;
using Privitix.Reflection;
using Privitix.Configuration;


using System.Collections.Generic;
using System.Xml.Serialization;

namespace WelmeRel.Online.PluginableSettings
{
    /// <summary>
    /// This is the base class for all settings plugins.
    /// A settings plugin contains the setting controls for a specific plugin that will be showed in the SettingsPage of the GUI.
    /// NOTE, before the settings page is shown to the user, the plugin is added to the list of globals UserControls:
    /// <code>
    /// Other.Settings.Globals.Settings.Add(Directory.Settings.Tags.PLUGIN_USER_CONTROLS,
    ///                     VirtualASCXFilePath, true);
    /// </code>
    /// </summary>
    public abstract class SettingsPlugin : ILoadable
    {
        /// <summary>
        /// This contains the relative file path to the user control file used for the settings page
        /// The path should be relative to the directory where the SettingsPage.aspx is located online.
        /// </summary>
        public abstract string VirtualASCXFilePath
        { get;}

        /// <summary>
        /// Provide the plugin an opportunity too save its settings (node in the XML file)
        /// </summary>
        /// <param name="settings"></param>
        public virtual void Save(Settings settings)
        {
        }

        /// <summary>
        /// Provide the plugin an opportunity too load its settings (node in the XML file)
        /// </summary>
        /// <param name="settings"></param>
        public virtual void Load(Settings settings)
        {
        }

        /// <summary>
        /// The settings object is a new ApplicationSettings specifically tied to the current instance of the Plugin.
        /// In this way the plugin can have its own settings file which is loaded as its been written in the GGO.ASCX file
        /// This is the only place where the plugin will access, save and load its own settings-file.
        /// </summary>
        /// <param name="appSettings"></param>
        public abstract void Save(ApplicationSettings appSettings);

        /// <summary>
        /// The settings object is a new ApplicationSettings specifically tied to the current instance of the Plugin.
        /// In this way the plugin can have its own settings file which is loaded as its been written in the GGO.ASCX file
        /// This is the only place where the plugin will access, save and load its own settings-file.
        /// </summary>
        /// <param name="appSettings"></param>
        public abstract void Load(ApplicationSettings appSettings);

        /// <summary>
        /// Provide the plugin an opportunity to load its own properties (key-value pairs) when performing
        /// a batch reset on all or specified devices.
        /// </summary>
        /// <returns></returns>
        public abstract IEnumerable<KeyValuePair<string, object>> GetBatchProperties();

        /// <summary>
        /// Provide the plugin an opportunity to save its own properties,
        /// when performing a batch reset for all or specified devices.
        /// </summary>
        /// <param name="dicProperties"></param>
        /// <param name="appSettings"></param>
        public abstract void SaveBatchProperties(Dictionary<string, object> dicProperties, ApplicationSettings appSettings);

        /// <summary>
        /// These explicit implementations are reachable only through an ILoadable reference.
        /// Loading a settings plugin runs no steps of its own here.
        /// </summary>
        void ILoadable.Load(LoadableType loadableType)
        {
        }
        /// <summary>
        /// Install and Upgrade are empty too, so settings plugins keep no install-time state.
        /// Subclasses cannot override these members. A subclass can only re-implement ILoadable to
        /// change them.
        /// </summary>
        void ILoadable.Install(LoadableType loadableType)
        {
        }
        void ILoadable.Upgrade(LoadableType loadableType)
        {
        }
        /// <summary>
        /// Dependencies is null rather than an empty list, so any reader must test for null before
        /// iterating.
        /// </summary>
        List<Type> ILoadable.Dependencies
        {
            get { return null; }
        }
    }
}
