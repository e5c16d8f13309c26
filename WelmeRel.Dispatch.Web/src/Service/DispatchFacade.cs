/*
 * Serves the dispatch jobs of an application: listing, saving, deleting and sending them to users'
 * devices, reading their delivery status and cancelling pending sends. Each method first resolves
 * a session for the application ID, then checks a DispatchAuthorize built from a write flag and
 * the user IDs tied to the job. Job records go through JobReader and JobWriter, per-device
 * delivery rows through JobStatusWriter and JobStatusReader. Device commands travel over a fresh
 * WelmeRelClientCmd connection logged in as the system user, and failures while sending are
 * rethrown as CallaVexException with a dispatch key.
 */
using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;

using Privitix;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Logging;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Serialization;
using Privitix.Web;
using Privitix.Web.Services;

using WelmeRel.Client;
using WelmeRel.Online;
using WelmeRel.Online.Configuration;
using WelmeRel.Online.Directory;
using WelmeRel.Dispatch;
using WelmeRel.Dispatch.Security;
using WelmeRel.Dispatch.Command;
using AuthorizationException = Privitix.Directory.Security.AuthorizationException;

namespace WelmeRel.Dispatch.Web.Service
{
    public abstract class DispatchFacade : ServiceFacadeBase
    {
        /// <summary>
        /// Returns the jobs in the date range that match the vehicle and state filters. A job is
        /// kept when read rights (flag false) cover its creator or the worker of its first
        /// assignment. Jobs that fail the check are left out of the result without raising an
        /// error.
        /// </summary>
        public SerializationWrapper GetJobs(int iApplicationID, DateTime dtFrom, DateTime dtTo, int[] arrVehicleIDs, int[] arrStates)
        {
           Session session = GetSession(iApplicationID);

            List<Job> lctUpdatedJobs = new List<Job>();
            JobReader reader = new JobReader();
            foreach (Job job in reader.GetJobs(iApplicationID, dtFrom, dtTo, arrVehicleIDs, arrStates))
            {
                // Only the first assignment's worker is considered.
                DispatchAuthorize authorization = new DispatchAuthorize(false, new int[] { job.UserID, job.Assignments[0].Worker.Id });
                if (authorization.Authorize(session))
                {
                    lctUpdatedJobs.Add(job);
                }
            }

            return new SerializationWrapper(lctUpdatedJobs, "result");
        }

        /// <summary>
        /// Saves a job, where ID 0 means a new one, and returns it as stored. A new job is checked
        /// for write rights against the caller's own ID. An existing job is checked against the
        /// owner and worker loaded from storage, not the ones in the submitted job.
        /// </summary>
        public SerializationWrapper AddJob(int iApplicationID, Job job, int iWorkerID)
        {
            Session session = GetSession(iApplicationID);

            int[] arrRightsUserIDs = new int[] { session.UserID };
            if (job.ID != 0)
            {
                JobReader storedReader = new JobReader();
                List<Job> lctStoredJob = new List<Job>(storedReader.GetJobs(new int[] { job.ID }));
                Job storedJob = lctStoredJob.Count > 0 ? lctStoredJob[0] : null;
                arrRightsUserIDs = new int[] { storedJob.UserID, storedJob.Assignments[0].Worker.Id };
            }

            DispatchAuthorize authorization = new DispatchAuthorize(true, arrRightsUserIDs);
            if (!authorization.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient permissions to perform that operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            // New jobs get the caller as owner; an existing job keeps whatever UserID the client
            // sent.
            if (job.ID == 0) job.SetUser(session.UserID);

            GateUserBag currentWorker = job.Assignments[0].Worker;
            // The worker is only looked up again when the requested ID differs. If no user with
            // that ID is found, the assignment receives the default value.
            if (currentWorker.Id != iWorkerID)
            {
                GateUserReader reader= new GateUserReader();
                List<GateUserBag> lstWorkers = new List<GateUserBag>(reader.GetUsersByIDs(new int[] { iWorkerID }, 0, 1));
                GateUserBag worker = lstWorkers.Count > 0 ? lstWorkers[0] : default(GateUserBag);
                job.Assignments[0].SetWorker(worker);
            }

            JobWriter writer = new JobWriter();
            // The job is read back by the returned ID so the client receives the stored version
            // rather than its own input.
            int iNewJobID = writer.AddJob(job, iApplicationID);

            // We now need to return the job to the client.
            JobReader selectReader = new JobReader();
            List<Job> lctUpdatedJobs = new List<Job>(selectReader.GetJobs(new int[] { iNewJobID }));
            Job updatedJob = lctUpdatedJobs.Count > 0 ? lctUpdatedJobs[0] : null;

            return new SerializationWrapper(updatedJob, "result");
        }

        /// <summary>
        /// Loads the stored job, requires write rights for its owner or first worker, then deletes
        /// it by ID.
        /// </summary>
        public void RemoveJob(int iApplicationID, int iJobID)
        {
            Session session = GetSession(iApplicationID);

            JobReader reader = new JobReader();
            List<Job> lctJob = new List<Job>(reader.GetJobs(new int[] { iJobID }));
            Job job = lctJob.Count > 0 ? lctJob[0] : null;

            DispatchAuthorize authorization = new DispatchAuthorize(true, new int[]{job.UserID, job.Assignments[0].Worker.Id});
            if (!authorization.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient permissions to perform that operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            JobWriter writer = new JobWriter();
            writer.RemoveJob(iJobID);
        }

        /// <summary>
        /// Sends the job to the first "_SendStop"-capable device of each positive user ID; zero and
        /// negative IDs are skipped. Every target is checked with AssertUserLevelAccess before
        /// anything is sent, so a single inaccessible user stops the whole call.
        /// </summary>
        public void SendJob(int iApplicationID, Job job, int[] arrUserIDs, int iMaxJobID)
        {
            Session session = GetSession(iApplicationID);

            int iSendToDevicesWithoutDispatch = 0;

            DispatchAuthorize authorization = new DispatchAuthorize(true, new int[] { session.UserID });
            if (!authorization.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient permissions to perform that operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            foreach (int iTargetUserID in arrUserIDs)
            {
                if (iTargetUserID > 0) session.AssertUserLevelAccess(iTargetUserID);
            }

            // The original ID is kept because SetID below can replace job.ID during the loop.
            // Later status rows therefore still refer to the real job.
            int iJobID = job.ID;

            try
            {
                foreach (int iUserID in arrUserIDs)
                {
                    if (iUserID > 0)
                    {
                        DeviceReader deviceReader = new DeviceReader();
                        List<DeviceBag> lstDevices = new List<DeviceBag>(deviceReader.GetByOwnerIDAndCommand(iUserID, "_SendStop"));
                        if (lstDevices.Count > 0)
                        {
                            DeviceBag device = lstDevices[0];

                            // A status row is written before the command goes out. When iMaxJobID
                            // is positive and the row gives a positive VirtualJobID, the job is
                            // sent under that ID instead.
                            JobStatusWriter jobStatus = JobStatusWriter.AddRow(iJobID,
                                job.Assignments[0].ID,
                                iUserID, device.ID,
                                iMaxJobID);

                            if (iMaxJobID > 0 && jobStatus.VirtualJobID > 0)
                            {
                                job.SetID(jobStatus.VirtualJobID);
                            }

                            try
                            {
                                // Devices whose protocol is "Plain" are routed by sms; all others
                                // are routed direct.
                                string strDestinationRoute = (device.ProtocolID == "Plain" ? "sms" : "direct");
                                SendStopCmdBuilder command = new SendStopCmdBuilder(
                                    new ROUTE("device", device.ID.ToString(), strDestinationRoute, session.ApplicationID), job);

                                // Each device gets its own connect, send and disconnect cycle.
                                WelmeRelClientCmd connection = new WelmeRelClientCmd(
                                    ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
                                connection.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
                                connection.CmdToServer(command);
                                connection.Disconnect();
                            }
                            catch (Exception)
                            {
                                // If sending fails, this device's status row is dropped and the
                                // error ends the loop. Sends already made to earlier users stay in
                                // place.
                                JobStatusWriter.RemoveRow(jobStatus.ID);
                                throw;
                            }
                        }
                        else
                        {
                            iSendToDevicesWithoutDispatch++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any subsystem can throw exceptions of this type and we catch it and handle it gracefully
                throw new CallaVexException(ex.Message, "DISPATCH_EXCEPTION_SENDSTOP");
            }

            // Users with no capable device are counted rather than failing at once, so the others
            // still receive the job. Example: with 3 IDs and one user lacking a device, the
            // message reads "1 of the 3 selected users…". The total counts every entry in
            // arrUserIDs, including skipped non-positive ones.
            if (iSendToDevicesWithoutDispatch > 0)
            {
                throw new CallaVexException(iSendToDevicesWithoutDispatch + " of the " + arrUserIDs.Length + " selected users have no device that supports dispatch.", "DISPATCH_EXCEPTION_SENDSTOP");
            }
        }

        /// <summary>
        /// Requires read rights for the job's owner or first worker, then returns the per-device
        /// status rows of that job.
        /// </summary>
        public SerializationWrapper GetJobStatus(int iApplicationID, int iJobID)
        {
            Session session = GetSession(iApplicationID);

            JobReader jobReader = new JobReader();
            List<Job> lctJob = new List<Job>(jobReader.GetJobs(new int[] { iJobID }));
            Job job = lctJob.Count > 0?lctJob[0]:null;

            DispatchAuthorize authorization = new DispatchAuthorize(false, new int[] { job.UserID, job.Assignments[0].Worker.Id });
            if (!authorization.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient permissions to perform that operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

            JobStatusReader reader = new JobStatusReader();
            var lstItems = reader.GetJobStatus(iJobID);

            return new SerializationWrapper(lstItems, "result");
        }

        /// <summary>
        /// Cancels undelivered sends to one device. The caller needs write rights and access to the
        /// device's owner.
        /// </summary>
        public void AbortSendJob(int iApplicationID, int iDeviceID)
        {
            Session session = GetSession(iApplicationID);

            DispatchAuthorize authorization = new DispatchAuthorize(true, new int[] { session.UserID });
            if (!authorization.Authorize(session))
            {
                throw new AuthorizationException("You have insufficient permissions to perform that operation", AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }
            Device device = new Device();
            device.LoadByID(iDeviceID);
            session.AssertUserLevelAccess(device.DeviceOwnerID);

            Privitix.DAO.Transaction transaction = null;
            
            try
            {
                JobStatusWriter writer = new JobStatusWriter();
                // Removing the unconfirmed rows and resetting the device's "Commands" queue share
                // one transaction. The rows are only committed after the reset command has been
                // sent, and a failure rolls the removal back.
                transaction = writer.BeginTransaction();
                writer.RemoveUnconfirmed(iDeviceID);

                CmdQueueResetCmdBuilder command = new CmdQueueResetCmdBuilder("device", iDeviceID, true, "Commands");
                WelmeRelClientCmd connection = new WelmeRelClientCmd(
                    ServerCapabilities.ServiceAddress(), ServerCapabilities.TcpNmeaPort());
                connection.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
                connection.CmdToServer(command);
                connection.Disconnect();

                transaction.Commit();
                // Clearing the reference marks the transaction as finished, so the catch block
                // never rolls back a committed one.
                transaction = null;
            }
            catch (Exception ex)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                    transaction = null;
                }

                // Any subsystem can throw exceptions of this type and we catch it and handle it gracefully
                throw new CallaVexException(ex.Message, "DISPATCH_EXCEPTION_SENDSTOP");
            }
        }
    }
}
