/*
 * Edits two report quotas in a settings control: a processing limit shown in whole hours and a
 * rendering limit shown in whole minutes, both stored in ReportQuotaSettingsPlugin as seconds.
 * InitControl clears the error labels and fills the text boxes from an existing plugin. Validate
 * checks both boxes and writes its messages into the matching labels. GetSettings parses the boxes
 * back into seconds and adds the two checkbox flags. GetSettings parses without a guard, so text
 * that Validate would flag makes it throw.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using WelmeRel.Online.PluginableSettings;
using WelmeRel.Reporting.v3;
using Privitix.Validation;

namespace WelmeRel.Reporting.Web.v3.Controls
{
    public class ReportQuotaControl : Privitix.Web.UI.UserControlBase, ISettingControlPlugin
    {
        protected CheckBox CBBatchReportProcessingQuota;
        protected TextBox TextBoxReportProcessingQuota;
        protected Label LabelReportProcessingQuotaError;
        protected CheckBox CBBatchReportRenderingQuota;
        protected TextBox TextBoxReportRenderingQuota;
        protected Label LabelReportRenderingQuotaError;

        public void InitControl(WelmeRel.Online.PluginableSettings.SettingsPlugin quotaSettings)
        {
            m_ResetErrors();
            // The cast throws InvalidCastException if the plugin passed in is of another settings
            // type.
            ReportQuotaSettingsPlugin reportQuota = (ReportQuotaSettingsPlugin)quotaSettings;
            // The int cast truncates toward zero, so partial hours are dropped. For example, 5400
            // seconds is 1.5 hours and shows as 1, and GetSettings then saves it back as 3600.
            int quotaValue = (int)(TimeSpan.FromSeconds((double)reportQuota.ProcessingLimitSec).TotalHours);
            this.TextBoxReportProcessingQuota.Text = "" + quotaValue;
            // The same truncation applies in minutes: 150 seconds shows as 2 and is saved back as
            // 120.
            int renderingQuotaValue = (int)(TimeSpan.FromSeconds((double)reportQuota.RenderingLimitSec).TotalMinutes);
            this.TextBoxReportRenderingQuota.Text = "" + renderingQuotaValue;
        }

        public WelmeRel.Online.PluginableSettings.SettingsPlugin GetSettings()
        {
            ReportQuotaSettingsPlugin  settingsPlugin = new ReportQuotaSettingsPlugin();
            // int.Parse throws on empty, non-numeric or out-of-range text; Validate reports those
            // same inputs as errors instead of throwing.
            int quotaValue = int.Parse(TextBoxReportProcessingQuota.Text);
            settingsPlugin.ProcessingLimitSec = (int)(TimeSpan.FromHours(quotaValue).TotalSeconds);
            int renderingQuotaValue = int.Parse(TextBoxReportRenderingQuota.Text);
            settingsPlugin.RenderingLimitSec = (int)(TimeSpan.FromMinutes(renderingQuotaValue).TotalSeconds);
            // Checked is read whether or not InitBatch has made the checkboxes visible.
            settingsPlugin.ProcessingLimitSelected = CBBatchReportProcessingQuota.Checked;
            settingsPlugin.RenderingLimitSelected = CBBatchReportRenderingQuota.Checked;

            return settingsPlugin ;
        }

        public WelmeRel.Online.PluginableSettings.SettingsPlugin CreateSettings()
        {
            return new ReportQuotaSettingsPlugin();
        }

        public void InitBatch()
        {
            CBBatchReportProcessingQuota.Visible = true;
            CBBatchReportRenderingQuota.Visible = true;
        }

        /// <summary>
        /// Called at the start of both InitControl and Validate, so messages from an earlier
        /// validation do not stay on the page.
        /// </summary>
        public void m_ResetErrors()
        {
            this.LabelReportProcessingQuotaError.Text = "";
            this.LabelReportRenderingQuotaError.Text = "";
        }
        /// <summary>
        /// Checks each box on its own, so both labels can show a message and the list holds zero,
        /// one or two errors. An empty list means GetSettings can parse both boxes.
        /// </summary>
        public IEnumerable<ValidationError> Validate()
        {
           m_ResetErrors();
           List<ValidationError> errors = new List<ValidationError>();

            try
            {
                int quotaValue = int.Parse(this.TextBoxReportProcessingQuota.Text);
                // Only values below zero are flagged; 0 passes this check.
                if (quotaValue < 0)
                {
                    string strerror = "Report processing quota must be greater than 0.";
                    LabelReportProcessingQuotaError.Text = strerror;
                    errors.Add(new ValidationError(strerror));
                }
            }
            catch (Exception ex)
            {
                // Reached for any parse failure, such as empty text or a value beyond the int
                // range. Each box therefore adds at most one error.
                string strError = "Report processing quota must be a number.";
                LabelReportProcessingQuotaError.Text = strError;
                errors.Add(new ValidationError(strError));
            }

            try
            {
                int quotaRenderingValue = int.Parse(this.TextBoxReportRenderingQuota.Text);
                if (quotaRenderingValue < 0)
                {
                    string strerror = "Report rendering quota must be greater than 0.";
                    LabelReportRenderingQuotaError.Text = strerror;
                    errors.Add(new ValidationError(strerror));
                }
            }
            catch (Exception ex)
            {
                string strError = "Report rendering quota must be a number.";
                LabelReportRenderingQuotaError.Text = strError;
                errors.Add(new ValidationError(strError));
            }

            return errors;
        }
    }
}
