/*
 * Edits the site-wide cleanup settings: whether a daily "Cleanup" scheduled task exists, the local
 * time it runs at, and the site-level provider periods through a nested CleanupControl initialized
 * with application ID 0. On first load it reads the task and trigger from the default scheduler to
 * fill the checkbox and the hour and minute lists. On save it schedules or removes the task,
 * converting local time to UTC, sends a scheduler command to the server and then saves the
 * provider periods. Errors are logged and shown in the parent's status panel.
 */
using System;
using System.Web.UI.WebControls;
using Privitix.Scheduling;
using Privitix.Web.UI;
using NLog;
using WelmeRel.Online.Configuration;
using WelmeRel.Client;
using Privitix.Scheduling.Triggers;
using Privitix.Scheduling.Command;
using Privitix.Directory;

namespace WelmeRel.Cleanup
{
    public class CleanupSite : UserControlBase, ILayoutContent
    {
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        protected CheckBox CheckBoxEnabled;
        protected DropDownList DropDownListTriggerHour;
        protected DropDownList DropDownListTriggerMinute;
        protected Label LabelTimeZone;
        protected CleanupControl CleanupControl;
        protected Button ButtonSave;

        public void OnLoaded(bool bIsPostBack)
        {
            if (bIsPostBack == false)
            {
                try
                {
                    SchedulerManager schedulerMgr = new SchedulerManager();
                    using (IScheduler scheduler = schedulerMgr.GetDefaultScheduler())
                    {
                        m_InitTask(scheduler);
                        m_InitTrigger(scheduler);

                        CleanupControl.InitControl(0);
                    }
                }
                catch (Exception exc)
                {
                    m_nlog.ErrorException(exc.Message, exc);

                    SetStatus(exc.Message, "error");
                }
            }
        }

        private void m_InitTask(IScheduler scheduler)
        {
            ITaskDescription taskDesc = scheduler.GetTask("Cleanup");
            // The checkbox reflects only whether a task named "Cleanup" exists, not its trigger.
            CheckBoxEnabled.Checked = taskDesc != null;
        }

        private void m_InitTrigger(IScheduler scheduler)
        {
            DropDownListTriggerHour.Items.Clear();
            DropDownListTriggerMinute.Items.Clear();

            for (int i = 0; i < 24; i++)
            {
                string strHour = i.ToString();
                // Items are zero-padded to two digits (7 becomes "07"), so the SelectedValue
                // strings built below must be padded the same way.
                DropDownListTriggerHour.Items.Add((strHour.Length == 1 ? "0" : "") + strHour);
            }

            for (int i = 0; i < 60; i++)
            {
                string strMin = i.ToString();
                DropDownListTriggerMinute.Items.Add((strMin.Length == 1 ? "0" : "") + strMin);
            }

            IScheduleTrigger trigger = scheduler.GetTrigger("Cleanup");
            if (trigger != null)
            {
                // m_SaveTask stores the trigger's hour and minute in UTC, so the time is converted
                // back to the locale's time zone before it is shown.
                DateTime dt = WebContext.Locale.TimeZone.ToLocalTime(trigger.TriggerTime);

                int iHour = dt.Hour;
                string strHour = iHour.ToString();
                int iMin = dt.Minute;
                string strMin = iMin.ToString();

                DropDownListTriggerHour.SelectedValue = (strHour.Length == 1 ? "0" : "") + strHour;
                DropDownListTriggerMinute.SelectedValue = (strMin.Length == 1 ? "0" : "") + strMin;
            }

            LabelTimeZone.Text = WebContext.Locale.TimeZone.Normal.Name;
        }

        protected void ButtonSave_Click(object sender, EventArgs e)
        {
            try
            {
                m_SaveTask();

                // The task is saved first. If that throws, the provider periods are not saved and
                // the error is shown instead.
                CleanupControl.Save();

                SetStatus("Settings saved successfully!", "success");
            }
            catch (Exception exc)
            {
                m_nlog.ErrorException(exc.Message, exc);

                SetStatus(exc.Message, "error");
            }
        }

        private void m_SaveTask()
        {
            SchedulerManager schedulerMgr = new SchedulerManager();
            using (IScheduler scheduler = schedulerMgr.GetDefaultScheduler())
            {
                ITaskDescription desc = new TaskDescription("Cleanup", "Cleanup", typeof(CleanupTask));
                if (CheckBoxEnabled.Checked)
                {
                    int iHour = Convert.ToInt32(DropDownListTriggerHour.SelectedValue);
                    int iMin = Convert.ToInt32(DropDownListTriggerMinute.SelectedValue);

                    // Today's date is used so that the UTC conversion applies today's offset, and
                    // only the hour and minute of the result are kept. For example, 01:00 in a
                    // UTC+2 zone becomes 23:00 UTC of the previous day, and the daily trigger runs
                    // at 23:00.
                    DateTime dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, iHour, iMin, 0);

                    DateTime dtUtc = WebContext.Locale.TimeZone.ToUniversalTime(dt);

                    IScheduleTrigger trigger =
                        new DailyTrigger(dtUtc.Hour, dtUtc.Minute, 0, 0, true);

                    scheduler.Schedule(desc, trigger);
                }
                else
                {
                    // Unchecking removes the task that matches the same "Cleanup" description.
                    scheduler.RemoveTask(desc);
                }
            }

            // After the scheduler is changed, a scheduler command naming the default scheduler is
            // sent to the server at its service address and TCP port, logged in as the system
            // user.
            WelmeRelClientCmd gwClient = new WelmeRelClientCmd(
                ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
            gwClient.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
            gwClient.CmdToServer(new SchedulerCmdBuilder(SchedulerManager.DEFAULT_SCHEDULER_NAME));
            gwClient.Disconnect();
        }

        private void SetStatus(string strMessage, string strType)
        {
            Panel panelStatus = (Panel)Parent.FindControl("PanelStatus");
            Label labelStatus = (Label)panelStatus.FindControl("LabelStatus");

            labelStatus.Text = strMessage;
            panelStatus.CssClass = strType;
            panelStatus.Visible = true;
        }
    }
}
