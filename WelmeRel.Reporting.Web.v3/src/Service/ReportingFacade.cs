/*
 * Exposes reporting operations to web service callers: listing the reports and report definitions
 * a session may see, starting, polling, fetching and cancelling report jobs, editing report
 * layouts through saved revisions, reading job logs, and managing scheduled-report retries and the
 * failure-alert email setting. Most methods first resolve a Session for the given application
 * through GetSession, and many then check privileges such as _ViewReport, _CreateReport or
 * _SiteAdminUILogin before reading or writing. Report jobs are tracked by JobHandle records:
 * GenerateReport creates one, GetReportStatus and GetReportsProcessing poll it, FetchReport
 * renders output once its data is ready, and CancelReport aborts the matching queued command.
 * Several methods send a command to the server over a client connection that is opened and closed
 * within the call. Many methods log failures through the shared static logger and rethrow them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Data;

using WelmeRel.Reporting.v3;
using WelmeRel.Online.Directory;
using NLog;
using WelmeRel.Reporting.v3.Job;
using Views = WelmeRel.Reporting.v3.Views;
using Privitix.Nmea;
using WelmeRel.Online.Accumulator;
using Privitix.Directory.Security;
using System.Net.Mail;
using Privitix.Nmea.Command;
using Privitix.DAO;
using WelmeRel.Online.Reporting;
using WelmeRel.Reporting.v3.Output;
using Privitix.Message;
using WelmeRel.Online;
using Session = Privitix.Directory.Session;

namespace WelmeRel.Reporting.Web.v3.Service
{
    /// <summary>
    /// Holds no instance state: each method builds its own readers, writers and clients, so calls
    /// on one instance share nothing except the static logger.
    /// </summary>
    public abstract class ReportingFacade : Privitix.Web.Services.ServiceFacadeBase
    {

        /// <summary>
        /// One logger shared by all instances. Catch blocks write the exception with its type name,
        /// then a second line naming the application, report or handle that failed, and then
        /// rethrow.
        /// </summary>
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns the application's reports that the session may view, each flagged with whether
        /// it may also be edited, sorted by name ignoring case. An application with no visible
        /// reports yields an empty list rather than null.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Report> GetReports(int iApplicationID)
        {
            List<Report> oList = new List<Report>();

            try
            {
                Session oSess = GetSession(iApplicationID);

				WelmeRel.Reporting.v3.ReportReader oReader = new WelmeRel.Reporting.v3.ReportReader();

                AuthorizedReader<WelmeRel.Reporting.v3.Report> authReader = new AuthorizedReader<Report>();
                // AuthorizedReader narrows every report of the application down to those for which
                // the session holds _ViewReport.
                IEnumerable<Report> colReportViewers = authReader.Read(oReader.GetByApplication(iApplicationID), oSess, "_ViewReport");

                foreach (WelmeRel.Reporting.v3.Report oReport in colReportViewers)
                {
                    // CanEdit comes from the _CreateReport privilege on the report's definition,
                    // not on the report itself, so all reports built from one definition get the
                    // same value.
                    oReport.CanEdit = oSess.CheckApplicationPrivilege("_CreateReport", oReport.ReportDefinitionID);
                    oList.Add(oReport);
                }

                // Ordering uses invariant culture and ignores case, so "alpha", "Beta" and "gamma"
                // sort in that order whatever the server's locale is.
                oList.Sort(
                delegate(WelmeRel.Reporting.v3.Report a, WelmeRel.Reporting.v3.Report b) { return string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase); }
                );
            }
            catch (Exception ex)
            {
                // The exception and its type are logged, then the application id on a separate
                // line, before the exception is passed back to the caller.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Could not get reports for application {0}", iApplicationID);
                throw ex;
            }

            return oList;
        }

        /// <summary>
        /// Lists the report definitions the session may create reports from, drops any flagged
        /// IsEmpty, and sorts the rest by name ignoring case.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ReportDefinition> GetReportDefinitions(int iApplicationID)
        {
            List<ReportDefinition> oList = new List<ReportDefinition>();

            try
            {
                ReportDefinitionReader oReader = new ReportDefinitionReader();
                AuthorizedReader<ReportDefinition> authReader = new AuthorizedReader<ReportDefinition>();

                // The filter uses _CreateReport, which is the same privilege GetReports checks per
                // definition to set CanEdit, so the definitions listed here are the ones whose
                // reports show as editable.
                IEnumerable<ReportDefinition> colReportViewers = authReader.Read(oReader.GetAll(), GetSession(iApplicationID), "_CreateReport");

                foreach (ReportDefinition oReport in colReportViewers)
                {
                    // Empty definitions are skipped, so they never reach the caller even when the
                    // session is authorized for them.
                    if (oReport.IsEmpty)
                        continue;

                    oList.Add(oReport);
                }

                oList.Sort(
            delegate(ReportDefinition a, ReportDefinition b) { return string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase); }
            );
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not get Report definitions for application {0}", iApplicationID);
                throw ex;
            }

            return oList;
        }

        /// <summary>
        /// Resolves a template by its GUID, maps it to a report definition through the template's
        /// ObjectID, and then returns the viewable reports of that definition within this
        /// application, sorted by name.
        /// </summary>
        public System.Collections.Generic.IEnumerable<WelmeRel.Reporting.v3.Report> GetReportsByReportDefinitionGuid(int iApplicationID, string strGuid)
        {
            // The session is resolved before the try block, so a failure here reaches the caller
            // without going through the logging in the catch below.
            Session oOnline = GetSession(iApplicationID);
            List<WelmeRel.Reporting.v3.Report> oList = new List<WelmeRel.Reporting.v3.Report>();

            try
            {
                // A malformed GUID string makes the Guid constructor throw a FormatException,
                // which is logged and rethrown like any other failure in this block.
                Guid g = new Guid(strGuid);
                Privitix.Templating.TemplateManager oTemplateManager = new Privitix.Templating.TemplateManager();

                Privitix.Templating.TemplateBag oTb = oTemplateManager.GetTemplateByGuid(g);
                // A GUID that matches no template becomes an exception that carries the requested
                // GUID text.
                if (oTb == null)
                {
                    throw new Exception(string.Format("Template {0} was not found", strGuid));
                }
                ReportDefinitionReader oReader1 = new ReportDefinitionReader();
                ReportDefinition Obj1 = oReader1.GetById(oTb.ObjectID);

                WelmeRel.Reporting.v3.ReportReader oReader = new WelmeRel.Reporting.v3.ReportReader();

                AuthorizedReader<WelmeRel.Reporting.v3.Report> authReader = new AuthorizedReader<Report>();
                // Reports are limited to both the definition's ID and iApplicationID and then
                // filtered by _ViewReport for the session.
                IEnumerable<WelmeRel.Reporting.v3.Report> colReportViewers = authReader.Read(oReader.GetByReportDefinitionAndApplication(Obj1.ID, iApplicationID), oOnline, "_ViewReport");

                foreach (WelmeRel.Reporting.v3.Report oReport in colReportViewers)
                {
                    // As in GetReports, the edit flag depends on _CreateReport for the report's
                    // definition.
                    oReport.CanEdit = oOnline.CheckApplicationPrivilege("_CreateReport", oReport.ReportDefinitionID);
                    oList.Add(oReport);
                }

                oList.Sort(
                delegate(WelmeRel.Reporting.v3.Report a, WelmeRel.Reporting.v3.Report b) { return string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase); }
                );

            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not get reports by report definition {0} for application {1}", strGuid, iApplicationID);
                throw ex;
            }

            return oList;
        }

        /// <summary>
        /// Deletes a report and cancels its scheduling after checking that the caller holds
        /// _CreateReport for the report's definition.
        /// </summary>
        public void RemoveReport(int iApplicationID, int iReportID)
        {
            Session oSess = GetSession(iApplicationID);

            try
            {
                // The removal, the update and the schedule cancellation all run inside one
                // AutoTransaction, and Commit is reached only when all three return without
                // throwing.
                using (AutoTransaction autoTran = new AutoTransaction())
                {
                    ReportWriter oReportOp = new ReportWriter();
                    // The report is loaded first because the privilege check needs its
                    // ReportDefinitionID.
                    oReportOp.LoadByID(iReportID);

                    // The check happens inside the transaction but before any change, so a refusal
                    // leaves the report untouched.
                    if (!oSess.CheckApplicationPrivilege("_CreateReport", oReportOp.ReportDefinitionID))
                    {
                        throw new Privitix.Directory.Security.AuthorizationException("Require '_CreateReport' privilege");
                    }

                    oReportOp.Remove();
                    oReportOp.Update();

                    // CancelScheduling is static and takes the report id, so it does not depend on
                    // the loaded writer.
                    ReportWriter.CancelScheduling(iReportID);

                    autoTran.Commit();

                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(string.Format("Could not RemoveReport {0}", iReportID), ex);
                throw;
            }
        }

		/// <summary>
		/// Resolves the session for appId and then returns the job log view for iLogID as
		/// JobLogReader reads it.
		/// </summary>
		public Views.JobLogView IsProcessDone(int appId, int iLogID)
		{
			Session oSess = GetSession(appId);
			JobLogReader reader = new JobLogReader();
			return reader.GetByID(iLogID);
		}

		/// <summary>
		/// Asks for a report job's output to be emailed and returns the session user's email
		/// address.
		/// </summary>
		public string SetSendMail(int appId, int iLogID)
		{
			Session oSess = GetSession(appId);

			// request a new send e-mail request
			JobHandle handle = JobHandle.Get(iLogID);
			if (!oSess.CheckApplicationPrivilege("_SiteAdminUILogin") && handle.UserID != oSess.UserID)
			{
				throw new ReportingWebServiceException(string.Format("User {0} didn´t start process with handle {1}", oSess.UserID, iLogID));
			}
			// When the job's data is already ready, a send command is pushed to the server right
			// away; otherwise only the Waiting flag set further down is recorded.
			if (handle.IsDataReady())
			{
				WelmeRel.Reporting.v3.Command.SendReportCmdBuilder sendReportCmd = new WelmeRel.Reporting.v3.Command.SendReportCmdBuilder(oSess.ApplicationID, iLogID);
				WelmeRel.Client.WelmeRelClientCmd welmeRelClient = new WelmeRel.Client.WelmeRelClientCmd(WelmeRel.Online.Configuration.ServerCapabilities.ServiceAddress(), WelmeRel.Online.Configuration.ServerCapabilities.TcpNmeaPort());
				// Connect passes the literal "TRUST", the username of Session.CurrentSession
				// rather than of oSess, no password, and oSess's application id.
				welmeRelClient.Connect("TRUST", Session.CurrentSession.User.Username, null, oSess.ApplicationID);
				welmeRelClient.CmdToServer(sendReportCmd);
				welmeRelClient.Disconnect();
			}

			// The handle is set to SendReport.Waiting in both branches, after any command has
			// already been sent.
			handle.SetSendReport(SendReport.Waiting);
			return oSess.User.Email;
		}

        /// <summary>
        /// Wraps each report from GetReports in a ReportView, keeping its authorization filtering,
        /// its CanEdit flags and its name order.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ReportView> GetReportsViews(int iApplicationID)
        {
            try
            {
                IEnumerable<Report> oBagList = GetReports(iApplicationID);
                List<ReportView> oViewList = new List<ReportView>();

                foreach (Report oReport in oBagList)
                {
                    oViewList.Add(new ReportView(oReport));
                }

                return oViewList;
            }
            catch (Exception ex)
            {
                // A failure inside GetReports is logged there first and then logged a second time
                // here before being rethrown.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could reports for application {0} ", iApplicationID);
                throw ex;
            }
        }

        /// <summary>
        /// Reports whether one job handle's data is ready. No session is resolved here, so the
        /// result depends only on the handle.
        /// </summary>
        public ReportHandleView GetReportStatus(int iHandleID)
        {
            try
            {
                JobHandle oHandle = JobHandle.Get(iHandleID);

                // If the handle that comes back has an ID different from the one requested, the
                // call is treated as having no report for that handle.
                if (oHandle.ID != iHandleID)
                {
                    throw new ReportingWebServiceException(string.Format("No report for the handle {0}", iHandleID));
                }

                bool bDone = oHandle.IsDataReady();
                ReportHandleView oReportHandle = new ReportHandleView();
                oReportHandle.HandleID = oHandle.ID;
                // Only two states are ever reported: Done when IsDataReady is true and Processing
                // otherwise.
                oReportHandle.ReportState = bDone ? ReportProcessingState.Done : ReportProcessingState.Processing;
                return oReportHandle;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not get status for report handle {0} ", iHandleID);
                throw ex;
            }
        }

        /// <summary>
        /// Lists the session user's job handles, each with a Done or Processing state.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ReportHandleView> GetReportsProcessing(int iApplicationID)
        {
            try
            {
                Session oSess = GetSession(iApplicationID);

                List<ReportHandleView> oList = new List<ReportHandleView>();
                // The query is keyed on the session's user id; iApplicationID is used only to
                // resolve the session.
                IEnumerable<JobHandle> oHandleList = JobHandle.GetByUserID(oSess.UserID, true);

                foreach (JobHandle handle in oHandleList)
                {
                    oList.Add
                    (
                    new ReportHandleView
                    {
                        HandleID = handle.ID,
                        ReportState = handle.IsDataReady() ? ReportProcessingState.Done : ReportProcessingState.Processing
                    }
                    );
                }

                return oList;
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not list of processing reports for application {0} ", iApplicationID);
                throw ex;
            }
        }

        /// <summary>
        /// Starts a report job for a custom period and returns its handle and state. It refuses
        /// when the period is longer than 31 days or when the user already has a data-provider
        /// command queued or pending.
        /// </summary>
        public ReportHandleView GenerateReport(int iReportID, DateTime startDate, DateTime endDate)
        {
            var oReportReader = new ReportReader();
            var briefReport = oReportReader.GetById(iReportID);

            JobHandle handle = null;
            ReportHandleView returnView = null;

            // The limit is 31 whole days. For example, 1 Jan 00:00 to 1 Feb 00:00 is exactly 31
            // days and is allowed, while 1 Jan 00:00 to 1 Feb 00:01 is over the limit and throws.
            // A span with the end date before the start date is negative and passes this check.
            if (endDate.Subtract(startDate) > (new TimeSpan(31, 0, 0, 0, 0)))
            {
                ReportingWebServiceException ex = new ReportingWebServiceException("Maximum period length for the report is one month.");
                throw ex;
            }

            // The report's own ApplicationID selects the session. This call and the period check
            // both run outside the try block, so their failures are not logged by this method.
            Session oSession = GetSession(briefReport.ApplicationID);

            try
            {
                // CoreExtension check
                List<DeliveryStatus> deliveryStatuses = new List<DeliveryStatus>(new[] { DeliveryStatus.Queued, DeliveryStatus.Pending });

                // Looks back one day in UTC for commands carrying the data-provider command name
                // that this user has in the Queued or Pending state.
                WelmeRel.Reporting.v3.CoreExtensions.CmdQueueItemReaderExt readerExt = new WelmeRel.Reporting.v3.CoreExtensions.CmdQueueItemReaderExt();
                List<WelmeRel.Online.Command.CmdQueueItemBag> oQueueList = new List<WelmeRel.Online.Command.CmdQueueItemBag>(
                    readerExt.GetQueueListByUserID(DateTime.UtcNow.AddDays(-1), DateTime.UtcNow, deliveryStatuses, null, WelmeRel.Reporting.v3.Command.ReportDataProviderProcessCmdBuilder._NAME, oSession.UserID)
                    );

                // Any match at all refuses the new request; commands older than one day from now
                // are not counted.
                if (oQueueList.Count > 0)
                {
                    ReportingWebServiceException ex1 = new ReportingWebServiceException("Currently processing a report, only one report can be processed at a time.");
                    m_nlog.ErrorException(ex1.GetType().ToString(), ex1);
                    m_nlog.Error("Tried to process report {0} when another report was being processed", iReportID);
                    // This exception is logged here and then logged again by the outer catch
                    // before it reaches the caller.
                    throw ex1;
                }

                // The privilege is checked after the busy check, so a caller with a running job
                // sees the busy error before any authorization error.
                oSession.AssertApplicationPrivilege("_ViewReport", briefReport.ID);

                // The requested range is attached as the Period parameter, covering all days of
                // the week, before the job is started.
                briefReport.AddParameter("Period", new CustomPeriodParameter(startDate, endDate, DaysInWeek.All));

                try
                {
                    // View starts the job with SendAndSave delivery and the Unknow client context,
                    // and it returns the new job handle.
                    handle = briefReport.View(Report.ClientContext.Unknow, new JobOptions() { DoSend = SendReport.SendAndSave });
                }
                catch (Exception exception)
                {
                    // Make sure we remove all JobHandles
                    IEnumerable<JobHandle> handles = JobHandle.GetByUserID(oSession.UserID, true);
                    // On failure, every handle that GetByUserID returns for this user is deleted,
                    // not only a handle created by this call, and then the original exception is
                    // rethrown.
                    foreach (var jobHandle in JobHandle.GetByUserID(oSession.UserID, true))
                        jobHandle.Delete();
                    throw exception;
                }
                returnView = new ReportHandleView();
                returnView.HandleID = handle.ID;
                // The state is read once at creation, so it can already be Done if the data was
                // ready immediately.
                returnView.ReportState = handle.IsDataReady() ? ReportProcessingState.Done : ReportProcessingState.Processing;
            }
            catch (Exception ex1)
            {
                m_nlog.ErrorException(ex1.GetType().ToString(), ex1);
                m_nlog.Error("Could not process report {0} ", iReportID);
                throw ex1;
            }

            return returnView;
        }

        /// <summary>
        /// Renders the output for a job handle whose data is ready, putting back the parameters
        /// stored on the handle onto the report before generation.
        /// </summary>
        public ReportOutput FetchReport(int iHandleID)
        {
            try
            {
                ReportReader oReportReader = new ReportReader();
                JobHandle handle = JobHandle.Get(iHandleID);

                // A handle whose ReportID is 0 is treated as having no report to fetch.
                if(handle.ReportID==0)
                {
                    throw new ReportingWebServiceException(string.Format("Could not get report with handle : {0}", iHandleID));
                }

                Report reportToProcess = oReportReader.GetById(handle.ReportID);
                // The session comes from the report's application, and _ViewReport is asserted
                // before readiness is checked, so a caller without the privilege does not learn
                // whether the job is ready.
                Session oSession = GetSession(reportToProcess.ApplicationID);
                oSession.AssertApplicationPrivilege("_ViewReport", reportToProcess.ID);

                if (!handle.IsDataReady())
                {
                    // A handle that is not ready raises a ReportingException, which is logged here
                    // and again in the catch. Callers poll GetReportStatus until it shows Done
                    // before calling this method.
                    ReportingException ex = new ReportingException(String.Format("Report with handle {0} is not ready", iHandleID));
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                    m_nlog.Error("Report {0} is not ready ", handle.ReportID);
                    throw ex;
                }

                // The report was just loaded from storage, so it does not carry parameters that
                // were added to another instance; the handle's saved parameters are copied onto it
                // by name.
                handle.Parameters.ForEach((name, param) => reportToProcess.AddParameter(name, param));
                oSession.AssertApplicationPrivilege("_ViewReport", reportToProcess.ID);
                return reportToProcess.GenerateReport(new WelmeRel.Reporting.v3.ReportGenerationContext());
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not get output for report handle {0} ", iHandleID);
                throw ex;
            }
        }

        /// <summary>
        /// Aborts a report job and returns the ids of the handles it deleted or marked aborted. The
        /// list is empty when no queued command matched and the handle is top-level.
        /// </summary>
        public List<int> CancelReport(int iApplicationID, int iJobHandleID)
        {
            var ids = new List<int>();

            try
            {
                ReportReader reportReader = new ReportReader();

                JobHandle handle = JobHandle.Get(iJobHandleID);
                // As in GetReportStatus, a handle whose ID differs from the requested one means
                // there is no report for that id.
                if (handle.ID != iJobHandleID)
                {
                    throw new ReportingWebServiceException(string.Format("No report for the handle {0}", iJobHandleID));
                }

                // A top-level handle (ParentID 0) cannot be cancelled while any of its child jobs
                // belongs to a different user.
                if (handle.ParentID == 0 && Privitix.Collections.Enumerable.Exists(handle.GetChildJobs(), child => child.UserID != handle.UserID))
                {
                    throw new InvalidOperationException("Cannot abort this task. Other tasks depends on it");
                }

                Report report = reportReader.GetById(handle.ReportID);
                // An iApplicationID of 0 means the report's own application is used. For example,
                // 0 for a report in application 7 gives a session for application 7.
                int iApplicationId = (iApplicationID == 0 ? report.ApplicationID : iApplicationID);

                Session oAppSession = GetSession(iApplicationId);

                // This applies the same ownership rule as SetSendMail: holding _SiteAdminUILogin,
                // or being the user who started the handle, is required.
                if (!oAppSession.CheckApplicationPrivilege("_SiteAdminUILogin") && handle.UserID != oAppSession.UserID)
                {
                    throw new ReportingWebServiceException(string.Format("User {0} didn´t start process with handle {1}", oAppSession.UserID, iJobHandleID));
                }

                List<DeliveryStatus> deliveryStatuses = new List<DeliveryStatus>(new[] { DeliveryStatus.Queued, DeliveryStatus.Pending });

                WelmeRel.Reporting.v3.CoreExtensions.CmdQueueItemReaderExt readerExt = new WelmeRel.Reporting.v3.CoreExtensions.CmdQueueItemReaderExt();
                // The candidates are the Queued and Pending data-provider commands of the handle's
                // owner from the past day in UTC; the one to abort is picked out by its arguments.
                List<WelmeRel.Online.Command.CmdQueueItemBag> oQueueList = new List<WelmeRel.Online.Command.CmdQueueItemBag>(
                    readerExt.GetQueueListByUserID(DateTime.UtcNow.AddDays(-1), DateTime.UtcNow, deliveryStatuses, null, WelmeRel.Reporting.v3.Command.ReportDataProviderProcessCmdBuilder._NAME, handle.UserID)
                    );

                WelmeRel.Online.Command.CmdQueueItemBag oQueueItem = null;
                // Each command's argument sentences are scanned for an FRVAL named LogID whose
                // value parses as an integer equal to the handle id. For example, a LogID value of
                // "42" matches handle 42, while a value that does not parse is skipped.
                foreach (WelmeRel.Online.Command.CmdQueueItemBag cmdQueueItem in oQueueList)
                {
                    var cmdArgs = new WelmeRel.Online.Command.CmdArgCollection();
                    foreach (Sentence sentence in cmdArgs.LoadByCmdQueueItemID((Int64)cmdQueueItem.ID))
                    {
                        if (FRVAL.IsFRVAL(sentence))
                        {
                            FRVAL frVal = new FRVAL(sentence);
                            if (frVal.IsName("LogID"))
                            {
                                int result = 0;
                                if (Int32.TryParse(frVal.Value, out result) && result == iJobHandleID)
                                {
                                    oQueueItem = cmdQueueItem;
                                    // The break leaves only the sentence loop; the null check
                                    // after it then leaves the command loop, so the first matching
                                    // command is the one used.
                                    break;
                                }
                            }
                        }
                    }
                    if (oQueueItem != null)
                        break;
                }

                if (oQueueItem != null)
                {
                    WelmeRel.Client.WelmeRelClientCmd welmeRelClient = new WelmeRel.Client.WelmeRelClientCmd(
                        WelmeRel.Online.Configuration.ServerCapabilities.ServiceAddress(),
                        WelmeRel.Online.Configuration.ServerCapabilities.TcpNmeaPort());

                    try
                    {
                        // The abort is sent as the system user to the device named _CMDDEVICE that
                        // belongs to the command user, and it names the matched queue item's ID.
                        GateUser cmdUser = new GateUser();
                        cmdUser.LoadByUsername(Privitix.Directory.User.CMD_USERNAME);

                        welmeRelClient.Connect(Privitix.Directory.User.SYSTEM_USERNAME, Privitix.Directory.User.SYSTEM_PWD);

                        Device device = new Device();
                        device.LoadByNameAndOwner("_CMDDEVICE", cmdUser);
                        CmdQueueCmdAbortCmdBuilder abortCmd = new CmdQueueCmdAbortCmdBuilder(device.ID, oQueueItem.ID);

                        var result = welmeRelClient.CmdToServer(abortCmd);

                    }
                    finally
                    {
                        // The finally block disconnects only when a connection is open, so a
                        // failure in Connect or CmdToServer still closes any connection that was
                        // opened.
                        if (welmeRelClient.IsConnected)
                            welmeRelClient.Disconnect();
                    }
                }

                // After a matched abort, a child handle is deleted. A top-level handle has each of
                // its children deleted and their ids collected, and the handle itself is marked
                // aborted instead of being deleted.
                if (oQueueItem != null)
                {
                    ids.Add(handle.ID);
                    if (handle.ParentID > 0)
                    {
                        handle.Delete();
                    }
                    else
                    {
                        var children = new List<JobHandle>(handle.GetChildJobs());
                        if (children.Count > 0)
                        {
                            foreach (var child in children)
                            {
                                ids.Add(child.ID);
                                child.Delete();
                            }
                        }
                        handle.SetAborted();
                    }
                }
                else if (handle.ParentID > 0)
                {
                    // When no queued command is found, only a child handle is removed; a top-level
                    // handle is left unchanged and is not added to the returned list.
                    ids.Add(handle.ID);
                    handle.Delete();
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could cancel Report with handle {0} ", iJobHandleID);
                throw ex;
            }

            return ids;
        }

        /// <summary>
        /// Returns the table layout of a stored revision, or of the current definition when
        /// iRevisionID is 0 or less. It returns null when no matching definition is found.
        /// </summary>
        public TableDefinition GetRevision(int iApplicationID, int iRevisionID, int iReportDefinitionID)
        {
            Session oSession = GetSession(iApplicationID);

            // Unlike the report listings, layout editing requires _SiteAdminUILogin.
            oSession.AssertApplicationPrivileges("_SiteAdminUILogin");

            TableDefinition td = null;

            ReportDefinition reportDf = null;
            if (iRevisionID > 0)
            {
                // When the revision is found, ClearRevision is called with the definition and
                // revision ids before its layout is returned, so this read also writes.
                reportDf = new ReportDefinitionReader().GetRevision(iRevisionID);
                if (reportDf != null)
                {
                    ReportDefinitionWriter writer = new ReportDefinitionWriter();
                    writer.ClearRevision(iReportDefinitionID, iRevisionID);
                }
            }
            else
                reportDf = new ReportDefinitionReader().GetById(iReportDefinitionID);

            if (reportDf != null)
                td = reportDf.TableDefinition;

            return td;
        }

        // Return query metadata
        public LayoutResult GetReportLayout(int iApplicationID, int iReportDefinitionID)
        {
            // Builds the editor metadata for a definition: its latest revision id and layout, the
            // field names that can be used, the locale's measures and every available accumulator
            // type.
            Session oSession = GetSession(iApplicationID);

            oSession.AssertApplicationPrivileges("_SiteAdminUILogin");

            TableDefinition td = null;

            // The six built-in names come first. Query columns are appended only when not already
            // present, so a column named Now does not appear twice.
            List<string> fieldsFunctions = new List<string>(new string[] { "PeriodStart", "PeriodEnd", "ReportName", "ReportDescription", "ApplicationName", "Now" });
            List<string> measures = new List<string>();
            List<WelmeRel.Reporting.v3.StyleClasses.AccumulatorField> allAccumulators = new List<WelmeRel.Reporting.v3.StyleClasses.AccumulatorField>();

            int iRevisionID = 0;
            // When there is no revision, Value is null, so the revision id stays 0, the layout
            // stays null and only the built-in fields are returned.
            KeyValuePair<int, ReportDefinition> latest = new ReportDefinitionReader().GetLatestRevision(iReportDefinitionID);
            if (latest.Value != null)
            {
                td = latest.Value.TableDefinition;
                iRevisionID = latest.Key;

                // The query schema of the latest revision supplies the column names that are added
                // after the built-in fields.
                IEnumerable<DbColumn> result = latest.Value.Query.ExecuteSchema();
                foreach (var item in result)
                {
                    string field = item.ColumnName; ;
                    if (!fieldsFunctions.Contains(field))
                        fieldsFunctions.Add(field);
                }
            }

            // measures
            foreach (string measure in oSession.Locale.Measurement.Measures.Keys)
            {
                measures.Add(measure);
            }

            // accumulators
            AccumulatorReader oReader = new AccumulatorReader();
            IEnumerable<TypeInfo<Accumulator>> oTypes = oReader.GetAvailableTypes();

            foreach (TypeInfo<Accumulator> oTypeInfo in oTypes)
            {
                // Each available type is instantiated only to read its type metadata. FieldName
                // prefixes the class name with an underscore, so a class named SumAccumulator
                // gives the field name _SumAccumulator.
                Accumulator oAccumulator = oTypeInfo.Create();

                allAccumulators.Add(new WelmeRel.Reporting.v3.StyleClasses.AccumulatorField()
                {
                    Name = oAccumulator.GetType().Name,
                    FieldName = "_" + oAccumulator.GetType().Name,
                    AssemblyName = oAccumulator.GetType().Assembly.GetName().Name,
                    TypeName = oAccumulator.GetType().FullName
                });
            }

            return new LayoutResult(iRevisionID, td, fieldsFunctions, measures, allAccumulators);
        }

        /// <summary>
        /// Marks the definition as unsaved and stores tableDef as a new revision, returning the
        /// revision id that CommitChanges later takes.
        /// </summary>
        public int SaveChanges(int iApplicationID, int iReportDefinitionID, TableDefinition tableDef)
        {
            Session oSession = GetSession(iApplicationID);

            oSession.AssertApplicationPrivileges("_SiteAdminUILogin");

            ReportDefinitionWriter reportWriter = new ReportDefinitionWriter();
            reportWriter.LoadByID(iReportDefinitionID);
            // The "unsaved" state is written before the revision is saved, so the definition stays
            // flagged even if SaveRevision then throws.
            reportWriter.State = "unsaved";
            reportWriter.Update();

            int id = reportWriter.SaveRevision(tableDef);

            return id;
        }

        /// <summary>
        /// Makes a saved revision the live layout of the definition and then clears the
        /// definition's revisions.
        /// </summary>
        public void CommitChanges(int iApplicationID, int iReportDefinitionID, int iRevisionID)
        {
            Session oSession = GetSession(iApplicationID);

            oSession.AssertApplicationPrivileges("_SiteAdminUILogin");

            ReportDefinitionWriter oRevision = new ReportDefinitionWriter();

            oRevision.LoadByID(iReportDefinitionID);
            // The revision's layout is copied onto the definition and persisted by Update before
            // ClearRevisions runs.
            oRevision.TableDefinition = oRevision.GetLayoutRevision(iRevisionID);

            oRevision.Update();

            oRevision.ClearRevisions(iReportDefinitionID);
        }


        /// <summary>
        /// Returns the most recent iLimit job log entries of the session user in this application,
        /// keeping the order the reader returns them in.
        /// </summary>
        public IEnumerable<Views.JobLogView> GetJobLogBySession(int iApplicationID, int iLimit)
        {
            // A negative limit becomes 1000, while a limit of 0 starts the range at the end and
            // returns an empty list.
            if (iLimit < 0)
                iLimit = 1000;

            Session oSession = GetSession(iApplicationID);

            oSession.AssertApplicationPrivileges("_ViewReport");


            JobLogReader logReader = new JobLogReader();

            List<Views.JobLogView> oJobList = new List<Views.JobLogView>(logReader.GetJobLogBySession(iApplicationID, oSession.UserID));

            // Keeps the tail of the list. With 1,500 entries and a limit of 1000, iIndex is 500
            // and entries 500 to 1,499 are returned; with 300 entries iIndex is 0 and all of them
            // are kept.
            int iIndex = Math.Max(oJobList.Count - iLimit, 0);
            List<Views.JobLogView> oJobListTrimmed = oJobList.GetRange(iIndex, oJobList.Count - iIndex);

            return oJobListTrimmed;
        }

        /// <summary>
        /// This is an iterator method, so GetSession and the privilege check run only when
        /// enumeration begins, not when the method is called. It yields only jobs whose UserName
        /// equals the session user's Name.
        /// </summary>
        public IEnumerable<Views.JobLogView> GetJobs(int iApplicationID, int[] jobs)
        {
            Session oSession = GetSession(iApplicationID);

            oSession.AssertApplicationPrivileges("_ViewReport");

            JobLogReader logReader = new JobLogReader();

            foreach (var job in logReader.GetByID(jobs))
            {
                if (job.UserName == oSession.User.Name)
                    yield return job;
            }
        }

        /// <summary>
        /// Searches the job log between two dates with a search string for sessions holding
        /// _SiteAdminUILogin, and returns the results with the highest ID first.
        /// </summary>
        public IEnumerable<Views.JobLogView> GetJobLog(int iApplicationID, DateTime dtFrom, DateTime dtTo, string strSearch)
        {
            Session oSession = GetSession(iApplicationID);

            if (!oSession.CheckApplicationPrivilege("_SiteAdminUILogin"))
            {
                throw new Privitix.Directory.Security.AuthorizationException("Insufficient rights. Require '_SiteAdminUILogin'");
            }

            JobLogReader logReader = new JobLogReader();

            List<Views.JobLogView> oList = new List<Views.JobLogView>(logReader.Get(dtFrom, dtTo, strSearch));

            // Comparing right to left reverses the order, so ids 3, 9 and 5 come back as 9, 5 and
            // 3.
            oList.Sort(
                delegate(Views.JobLogView left, Views.JobLogView right) { return right.ID.CompareTo(left.ID); }
            );

            return oList;
        }

        /// <summary>
        /// Returns the detailed view of one job, but only to a session holding _SiteAdminUILogin.
        /// </summary>
        public Views.JobLogDetailedView GetJobDetails(int iApplicationID, int iJobID)
        {
            Session oSession = GetSession(iApplicationID);

            if (!oSession.CheckApplicationPrivilege("_SiteAdminUILogin"))
            {
                throw new Privitix.Directory.Security.AuthorizationException("Insufficient rights. Require '_SiteAdminUILogin'");
            }

            JobLogReader logReader = new JobLogReader();

            return logReader.GetDetails(iJobID);
        }

        /// <summary>
        /// Returns the processing statistics of one job, under the same _SiteAdminUILogin
        /// requirement.
        /// </summary>
        public IEnumerable<WelmeRel.Reporting.v3.Diagnostics.Statistics> GetProcessingStatistics(int iApplicationID, int iJobID)
        {
            Session oSession = GetSession(iApplicationID);

            if (!oSession.CheckApplicationPrivilege("_SiteAdminUILogin"))
            {
                throw new Privitix.Directory.Security.AuthorizationException("Insufficient rights. Require '_SiteAdminUILogin'");
            }

            JobLogReader logReader = new JobLogReader();

            return logReader.GetProcessStatistics(iJobID);
        }

        /// <summary>
        /// Returns scheduled-report statuses between dtMin and dtMax, either for all applications
        /// or for iAppID alone.
        /// </summary>
        public IEnumerable<WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportStatusBag> GetScheduledReportStatus(int iAppID, DateTime dtMin, DateTime dtMax)
        {
            try
            {
                Session oSession = GetSession(iAppID);
                WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportReader oReader = new WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportReader();
                // A dtMax of DateTime.MinValue, which is the default value, is treated as having
                // no upper bound.
                if (dtMax == DateTime.MinValue)
                {
                    dtMax = DateTime.MaxValue;
                }
                // A session whose application BOType is the site admin application type sees
                // scheduled reports from every application; any other session sees only those of
                // iAppID.
                return (oSession.Application.BOType == "WelmeRel.SiteAdminApplication.SiteAdminApplication") ? oReader.GetAll(dtMin, dtMax) : oReader.GetByApplication(iAppID, dtMin, dtMax);

            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not get scheduled reports for appID {0} between {1} and {2}", iAppID, dtMin, dtMax);
                throw;
            }
        }

        /// <summary>
        /// Marks one scheduled report as Resending and asks the server to retry the given
        /// recipients, all inside one transaction.
        /// </summary>
        public void RetryScheduledReportRecipient(int iAppID, int iScheduledReportID, IEnumerable<int> lstRecipientIDs)
        {
            Session oSession = GetSession(iAppID);
            using (AutoTransaction oTrans = new AutoTransaction())
            {
                // Update report status
                WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportStatusWriter oReportStatus = new WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportStatusWriter();
                oReportStatus.LoadByID(iScheduledReportID);
                // A report that is already Resending is refused with a ReportingException before
                // anything is changed.
                if (oReportStatus.ReportState == WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportState.Resending)
                {
                    throw new ReportingException("The report is already being resend");
                }
                oReportStatus.ReportState = WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportState.Resending;
                oReportStatus.Update();
                WelmeRel.Reporting.v3.ScheduledReportProgress.Command.RetryScheduledReportRecipientsCmdBuilder oSendCmd = new WelmeRel.Reporting.v3.ScheduledReportProgress.Command.RetryScheduledReportRecipientsCmdBuilder(iScheduledReportID, lstRecipientIDs);
                WelmeRel.Client.WelmeRelClientCmd welmeRelClient = new WelmeRel.Client.WelmeRelClientCmd(WelmeRel.Online.Configuration.ServerCapabilities.ServiceAddress(), WelmeRel.Online.Configuration.ServerCapabilities.TcpNmeaPort());
                welmeRelClient.Connect("TRUST", Session.CurrentSession.User.Username, null, oSession.ApplicationID);
                welmeRelClient.CmdToServer(oSendCmd);
                welmeRelClient.Disconnect();
                // Commit is reached only after the status update, CmdToServer and Disconnect have
                // all returned without throwing.
                oTrans.Commit();
            }
        }

        /// <summary>
        /// Batch form of the retry: each status that is not already Resending is switched to
        /// Resending, and only those ids are sent in a single retry command.
        /// </summary>
        public void RetryScheduledReports(int iAppID, IEnumerable<int> lstScheduledReportsStatusID)
        {
            Session oSession = GetSession(iAppID);
            using (AutoTransaction oTrans = new AutoTransaction())
            {
                // Update report status
                List<int> updatedReports = new List<int>();
                foreach (int id in lstScheduledReportsStatusID)
                {

                    WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportStatusWriter oReportStatus = new WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportStatusWriter();
                    oReportStatus.LoadByID(id);
                    // Statuses that are already Resending are skipped without any error, unlike
                    // the single-report retry, which throws for them.
                    if (!(oReportStatus.ReportState == WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportState.Resending))
                    {
                        oReportStatus.ReportState = WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportState.Resending;
                        oReportStatus.Update();
                        updatedReports.Add(id);
                    }
                }
                // When every id was already Resending, nothing is sent and Commit is never called.
                if (updatedReports.Count > 0)
                {
                    WelmeRel.Reporting.v3.ScheduledReportProgress.Command.RetryScheduledReportsCmdBuilder oSendCmd = new WelmeRel.Reporting.v3.ScheduledReportProgress.Command.RetryScheduledReportsCmdBuilder(updatedReports);
                    WelmeRel.Client.WelmeRelClientCmd welmeRelClient = new WelmeRel.Client.WelmeRelClientCmd(WelmeRel.Online.Configuration.ServerCapabilities.ServiceAddress(), WelmeRel.Online.Configuration.ServerCapabilities.TcpNmeaPort());
                    welmeRelClient.Connect("TRUST", Session.CurrentSession.User.Username, null, oSession.ApplicationID);
                    welmeRelClient.CmdToServer(oSendCmd);
                    welmeRelClient.Disconnect();
                    oTrans.Commit();
                }
            }
        }

        /// <summary>
        /// Returns the recipient records of one scheduled report status; failures are logged with
        /// the status id and rethrown.
        /// </summary>
        public IEnumerable<WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportRecipientBag> GetRecipientsForReportStatus(int iAppID, int iReportStatusID)
        {
            try
            {
                Session oSession = GetSession(iAppID);

                WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportReader oReader = new WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportReader();
                return oReader.GetRecipientsForReportStatus(iReportStatusID);
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                m_nlog.Error("Could not get scheduled reports recipients for {0} ID", iReportStatusID);
                throw;
            }
        }

        /// <summary>
        /// Stores the failure-alert email in the site settings. An empty value falls back to the
        /// default site admin's email, or removes the setting when that user has no email.
        /// </summary>
        public void SaveScheduledReportsSettings(int iAppID, WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportSettingsBag settings)
        {
            Session oSession = GetSession(iAppID);

            oSession.AssertApplicationPrivileges("_SiteAdminUILogin");

            // Both conditions must hold for the error, so an empty email skips validation and is
            // handled by the fallback below.
            if (!GateUser.IsValidEmail(settings.Email) && !string.IsNullOrEmpty(settings.Email))
            {
                throw new ReportingException("Email is invalid");
            }
            Privitix.Directory.SiteSettings oSiteSetting = Privitix.Directory.SettingsManager.GetSiteSettings();
            if (string.IsNullOrEmpty(settings.Email))
            {
                GateUser oUser = GateUser.GetDefaultSiteAdminAdministrator();
                if (oUser != null && !string.IsNullOrEmpty(oUser.Email))
                {
                    oSiteSetting.SetValue("REPORTS_FAILURE_ALERT_SUBSCRIBER_EMAIL", oUser.Email);
                }
                else
                {
                    oSiteSetting.RemoveValue("REPORTS_FAILURE_ALERT_SUBSCRIBER_EMAIL");
                }
            }
            else
            {
                oSiteSetting.SetValue("REPORTS_FAILURE_ALERT_SUBSCRIBER_EMAIL", settings.Email);
            }
            // The setting is changed in memory above and saved by this single Update call,
            // whichever branch was taken.
            oSiteSetting.Update();
        }

        /// <summary>
        /// Reads the failure-alert email. It falls back to the default site admin's email when the
        /// setting is absent, and to an empty string when that user is missing or has no email.
        /// </summary>
        public WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportSettingsBag GetScheduledReportsSettings(int iAppID)
        {
            Session oSession = GetSession(iAppID);

            Privitix.Directory.SiteSettings oSiteSetting = Privitix.Directory.SettingsManager.GetSiteSettings();
            string strSubsEmail = "";
            object objEmail = oSiteSetting.GetValue("REPORTS_FAILURE_ALERT_SUBSCRIBER_EMAIL");
            if (objEmail != null)
            {
                // A stored value is cast directly to string, matching what
                // SaveScheduledReportsSettings writes.
                strSubsEmail = (string)objEmail;
            }
            else
            {
                GateUser oUser = GateUser.GetDefaultSiteAdminAdministrator();
                if (oUser != null && !string.IsNullOrEmpty(oUser.Email))
                {
                    strSubsEmail = oUser.Email;
                }
            }
            WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportSettingsBag oSetting = new WelmeRel.Reporting.v3.ScheduledReportProgress.ScheduledReportSettingsBag();
            oSetting.Email = strSubsEmail;
            return oSetting;
        }
    }
}
