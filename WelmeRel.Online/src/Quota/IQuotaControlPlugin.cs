/*
 * Obsolete quota-specific form of ISettingControlPlugin. It has the same five members, typed on
 * QuotaSettingsPlugin instead of SettingsPlugin.
 */
using System;
using System.Collections.Generic;
using Privitix.Validation;

namespace WelmeRel.Online.Quota
{
    [Obsolete("Use ISettingControlPlugin instead")]
    public interface IQuotaControlPlugin
    {
        void InitControl(QuotaSettingsPlugin settings);
        QuotaSettingsPlugin GetSettings();
        QuotaSettingsPlugin CreateSettings();
        void InitBatch();
        IEnumerable<ValidationError> Validate();
    }
}
