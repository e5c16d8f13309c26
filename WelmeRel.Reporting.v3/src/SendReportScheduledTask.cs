/*
 * Runs one scheduled delivery of a report. It reads the report and renderer IDs from the task
 * parameters and loads the report. When any recipient tag has users, it sends the report in a
 * system-user session. It then records the outcome in the report's scheduled-status row and, for
 * repeating triggers, adds a new Scheduled row for the next trigger time. A missing report or
 * deleted application cancels the report's scheduling and marks any existing status row as a
 * permanent failure. All DAO work sits inside a round trip that is opened first and closed in the
 * finally block, so exceptions and the early return still end it.
 */
using System;
using System.Collections.Generic;

using Privitix.Scheduling;
using Privitix.Directory;
using WelmeRel.Online;
using System.Security.Principal;
using Privitix.DAO;
using WelmeRel.Reporting.v3.Job;
using NLog;

namespace WelmeRel.Reporting.v3
{
    public class SendReportScheduledTask : IScheduledTask
    {
        public SendReportScheduledTask()
        {
        }

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();


        public void Execute(ITaskExecutionContext context)
        {

            // Started before the try, so the finally block always has a started round trip to end.
            DAOFactory.StartRoundTrip(DAOFactory.PoolID.Default); // Start a round trip

            try
            {
                // Both parameters are required; a missing one throws before any report is loaded,
                // and the finally block still ends the round trip.
                if (context.TaskDescription.GetParameter("ReportID") == null)
                {
                    throw new ReportingException("ReportID was not set in SendReport Scheduler task");
                }
                if (context.TaskDescription.GetParameter("RendererID") == null)
                {
                    throw new ReportingException("RendererID was not set in SendReport Scheduler task");
                }

                // Each parameter must be a GenericParameter holding a boxed int; any other
                // parameter type or value type makes the cast throw InvalidCastException.
                int iReportID = (int)((Privitix.Scheduling.Parameters.GenericParameter)context.TaskDescription.GetParameter("ReportID")).Value;
                int iRendererID = (int)((Privitix.Scheduling.Parameters.GenericParameter)context.TaskDescription.GetParameter("RendererID")).Value;

                Report rReport = null;
                try
                {
                    rReport = (new ReportReader()).GetById(iReportID);

                    // The report's application is loaded only to check its Deleted flag, so a
                    // deleted application is handled exactly like a missing report.
                    Privitix.Directory.Application oApp = (Privitix.Directory.Application)Privitix.DAO.BOItem.CreateBoItem("applications", "application_id", rReport.ApplicationID);

                    if (oApp.Deleted)
                    {
                        rReport = null;
                        // Throwing here reuses the NotFoundException handler below for the
                        // deleted-application case.
                        throw new Privitix.DAO.NotFoundException("The Application was not found.");
                    }
                }
                catch (Privitix.DAO.NotFoundException ex)
                {
                    WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportStatusWriter oStatusWritter = new WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportStatusWriter();
                    // Scheduling is cancelled in every not-found case, but the status row is
                    // updated only when LoadAScheduledReportByReportID found one (IsNew false);
                    // with no row nothing is written.
                    ReportWriter.CancelScheduling(iReportID);
                    oStatusWritter.LoadAScheduledReportByReportID(iReportID);
                    if (!oStatusWritter.IsNew)
                    {
                        oStatusWritter.ErrorMessage = ex.Message;
                        oStatusWritter.ReportState = ScheduledReportProgress.ScheduledReportState.PermanentFailure;
                        oStatusWritter.Update();
                    }
                    return; // If the Report was not found, no data will exist in the DB...		
                }


                if (rReport != null)
                {
                    // A temporary session for the system user is tied to the report's application
                    // before sending; the finally block ends the session round trip.
                    GateUser oUser = new WelmeRel.Online.GateUser();
                    oUser.LoadByUsername(Privitix.Directory.User.SYSTEM_USERNAME);
                    Privitix.Directory.Session oTmpSession = (new AuthenticationManager()).CreateSession(oUser, null);
                    oTmpSession.ApplicationID = rReport.ApplicationID;


                    int iPeriodOffset = 0;
                    DateTime dtPeriodStart = DateTime.UtcNow;
                    DateTime dtPeriodEnd = DateTime.UtcNow;
                    if (rReport.ContainsParameter("Period"))
                    {
                        // PeriodOffset becomes 0 when the Period parameter is a
                        // CustomPeriodParameter2 and -1 for any other type; with no Period
                        // parameter it stays 0.
                        iPeriodOffset = ((rReport.GetParameter("Period") as CustomPeriodParameter2) == null) ? -1 : 0;

                        // The period bounds are kept for the next occurrence's status row; without
                        // a Period parameter both stay at the current UTC time.
                        WelmeRel.Online.Reporting.PeroidicalParameter temp = rReport.GetParameter("Period") as WelmeRel.Online.Reporting.PeroidicalParameter;

                        dtPeriodStart = temp.PeriodStart;
                        dtPeriodEnd = temp.PeriodEnd;
                    }

                    // A transport of None falls back to Email; any other transport is kept as is.
                    ReportDeliveryTransport deliveryTransport =  rReport.DeliveryTransport == ReportDeliveryTransport.None?ReportDeliveryTransport.Email: rReport.DeliveryTransport;
                    WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportStatusWriter oStatusWritter =
                        new WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportStatusWriter();
                    // The loaded row's ID is passed to the job as ScheduledReportStatusID.
                    oStatusWritter.LoadAScheduledReportByReportID(iReportID);

                    // When no recipient tag has users, nothing is sent and any existing status row
                    // is marked Dispatched directly.
                    if (m_reportHasRecipients(rReport))
                    {
                        rReport.Send(Report.ClientContext.System,
                            new JobOptions() { DeliveryTransaport = deliveryTransport, RecipientDeviceID = 0, RendererID = iRendererID, PeriodOffset = iPeriodOffset,ScheduledReportStatusID = oStatusWritter.ID}, false);
                    }
                    else
                    {
                        if (!oStatusWritter.IsNew)
                        {
                            oStatusWritter.ReportState = ScheduledReportProgress.ScheduledReportState.Dispatched;
                            oStatusWritter.Update();
                        }
                    }

                    // A next-occurrence row is added only for repeating triggers; ScheduledFor
                    // comes from the trigger's next firing, and the period stored is this run's
                    // period.
                    if (context.Trigger != null)
                    {
                        if (context.Trigger.Repeat) // schedule next occurance
                        {
                            var sr = new ScheduledReportProgress.ScheduledReportStatus()
                            {
                                ReportState = ScheduledReportProgress.ScheduledReportState.Scheduled,
                                ReportID = iReportID,
                                ScheduledAt = DateTime.UtcNow,
                                PeriodStart = dtPeriodStart,
                                PeriodEnd = dtPeriodEnd,
                                Transport = deliveryTransport,
                                ScheduledFor = context.Trigger.Next().TriggerTime
                            };
                            // A fresh writer is used so the new row is added instead of changing
                            // the row loaded above.
                            oStatusWritter = new WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportStatusWriter();
                            oStatusWritter.Add(sr);
                            oStatusWritter.Update();
                        }
                    }
                }

            }
            finally
            {
                // Release the roundtrip (thus also all the DAO instances created after the roundtrip start
                Privitix.Directory.Session.EndSessionRoundTrip();
                Privitix.DAO.DAOFactory.EndRoundTrip(this.GetType().ToString()); // End the roundtrip
            }
        }

        /// <summary>
        /// Checkes if a report has any recipent
        /// </summary>
        /// <param name="report"></param>
        /// <returns></returns>
        private bool m_reportHasRecipients(Report report)
        {
            bool bHasRecipients = false;
            // Returns true at the first recipient tag with at least one user. No recipient IDs, or
            // tags that all have no users, give false. For example, tags 3 and 7 where only 7 has
            // users give true.
            List<int> listIDs = new List<int>(report.GetRecipients());
            if (listIDs.Count > 0)
            {
                UserTagReader oTagReader = new UserTagReader();
                foreach (UserTag tag in oTagReader.GetByIDs(listIDs))
                {
                    if (tag.UsersIDs.Count > 0)
                    {
                        bHasRecipients = true;
                        break;
                    }
                }

            }
            return bHasRecipients;
        }
    }
}
