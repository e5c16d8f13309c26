/*
 * Contract for a settings control plugin: initialise it from a SettingsPlugin, read or create
 * settings, prepare batch use, and return validation errors.
 */
using System.Collections.Generic;
using Privitix.Validation;

namespace WelmeRel.Online.PluginableSettings
{
    public interface ISettingControlPlugin
    {
        void InitControl(SettingsPlugin settings);
        SettingsPlugin GetSettings();
        SettingsPlugin CreateSettings();
        void InitBatch();
        IEnumerable<ValidationError> Validate();
    }
}
