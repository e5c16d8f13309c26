using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.Scheduling;
using Privitix.Scheduling.Parameters;
using WelmeRel.Client;
using WelmeRel.Online.Configuration;
using Privitix.Directory;
using WelmeRel.Online.Accumulator.Command;
using Jayrock.Json;
using Privitix.DAO;
using NLog;
using Privitix.Collections;

namespace WelmeRel.Online.Accumulator
{
    /// <summary>
    /// Resets an <see cref="Accumulator"/> at a given schedule.
    /// </summary>
    public class AccumulatorResetTask : IScheduledTask
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AccumulatorResetTask"/> class.
        /// </summary>
        public AccumulatorResetTask()
        {
        }

        /// <summary>
        /// Schedules an <see cref="AccumulatorType"/> to run at be reset at a given time.
        /// </summary>
        /// <remarks>Any previous schedule for this type will be canceled if the <paramref name="trigger"/> is <c>null</c>.</remarks>
        /// <param name="iAccumulatorTypeId">the AccumulatorType to run. This cannot be 0.</param>
        /// <param name="trigger">the reset schedule to use. Specify <c>null</c> to cancel the schedule.</param>
        public void UpdateSchedule(Int32 iAccumulatorTypeId, IScheduleTrigger trigger)
        {
            // Task IDs are formed from the type ID, so zero and negative IDs are rejected before
            // any schedule changes.
            if(iAccumulatorTypeId <= 0)
            {
                throw new ArgumentException("AccumulatorType Id cannot be less than or equal with 0.");
            }

            bool bNeedTransaction;
            if (trigger != null)
            {
                m_Schedule(iAccumulatorTypeId, trigger);
                bNeedTransaction = true;
            }
            else
            {
                // Cancelling a type that has no task returns false, and then the scheduler is not
                // reset.
                bNeedTransaction = m_Cancel(iAccumulatorTypeId);
            }

            // Reset the scheduler so that the reset task get updated.
            if (bNeedTransaction)
            {
                // Inside a transaction, the scheduler reset is put off until the transaction is
                // done, so the running scheduler never sees a schedule that might still be rolled
                // back.
                Transaction t = Transaction.GetThreadTransaction();
                if (t != null)
                {
                    t.TransactionDone += new Transaction.TransactionDoneHandler(m_ResetScheduler);
                }
                else
                {
                    // With no transaction there is nothing to wait for, so the reset runs at once.
                    m_ResetScheduler(null, true);
                }
            }
        }

        /// <summary>
        /// Schedules the task.
        /// </summary>
        /// <param name="iAccumulatorTypeID">the AccumulatorType Id.</param>
        /// <param name="trigger">the reset schedule to use.</param>
        private void m_Schedule(int iAccumulatorTypeID, IScheduleTrigger trigger)
        {
            Dictionary<string, ITaskParameter> pars =
                new Dictionary<string, ITaskParameter>();

            pars["AccumulatorTypeID"] = new GenericParameter(iAccumulatorTypeID);

            SchedulerManager smngr = new SchedulerManager();

            IScheduler scheduler = smngr.GetDefaultScheduler();

            // The same task ID is used for every call with this type ID, so scheduling again
            // replaces the type's earlier entry.
            scheduler.Schedule(new TaskDescription(m_GenerateTaskID(iAccumulatorTypeID), "Accumulator",
                this.GetType(), pars), trigger);
        }

        /// <summary>
        /// Cancels the task.
        /// </summary>
        /// <param name="iAccumulatorTypeID">the AccumulatorType Id.</param>
        /// <returns><c>true</c> if a task was removed, <c>false</c> otherwise.</returns>
        private bool m_Cancel(int iAccumulatorTypeID)
        {
            SchedulerManager smngr = new SchedulerManager();
            IScheduler scheduler = smngr.GetDefaultScheduler();
            ITaskDescription task = scheduler.GetTask(m_GenerateTaskID(iAccumulatorTypeID));
            if (task != null)
            {
                scheduler.RemoveTask(task);
                return true;
            }
            return false;
        }

        private string m_GenerateTaskID(int iAccumulatorTypeID)
        {
            // For example, type 42 gives "ACC_TYPE_RESET_42". m_Cancel relies on this exact format
            // to find the task again.
            return "ACC_TYPE_RESET_" + iAccumulatorTypeID;
        }

        /// <summary>
        /// Called whenever a transaction is done. For example when creating or deleting the <see cref="AccumulatorType"/>.
        /// </summary>
        /// <param name="transaction">the <see cref="Transaction"/> that that triggered the event. This may be <c>null</c>.</param>
        /// <param name="bSuccess"><c>true</c> if the transaction was successfully done, 
        /// <c>false</c> otherwise.</param>
        private void m_ResetScheduler(Transaction transaction, bool bSuccess)
        {
            try
            {
                WelmeRelClientCmd client =
                               new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(),
                               ServerCapabilities.NmeaPort());

                // The scheduler reload is sent as a command to the running server, so it happens
                // in that process rather than in this one.
                client.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
                client.CmdToServer(new Privitix.Scheduling.Command.SchedulerCmdBuilder(SchedulerManager.DEFAULT_SCHEDULER_NAME));
                client.Disconnect();
            }
            catch (Exception ex)
            {
                NLog.LogManager.GetCurrentClassLogger().ErrorException("Error resetting accumulator", ex);
            }
            finally
            {
                if (transaction != null)
                {
                    // The handler unsubscribes itself so the transaction cannot call it a second
                    // time.
                    transaction.TransactionDone -= m_ResetScheduler;
                }
            }
        }

        #region IScheduledTask Members

        void IScheduledTask.Execute(ITaskExecutionContext context)
        {
            // The round trip is ended in finally, so a failing reset still releases the pooled DAO
            // resources and the session.
            DAOFactory.StartRoundTrip(DAOFactory.PoolID.Default);
            try
            {
                GenericParameter parameter = (GenericParameter)context.TaskDescription.GetParameter("AccumulatorTypeID");
                int iAccumulatorTypeID = (int)parameter.Value;

                var triggers = GetTriggers(context);
                ProcessTriggers(iAccumulatorTypeID, triggers);
            }
            finally
            {
                Session.EndSessionRoundTrip();
                DAOFactory.EndRoundTrip(GetType().ToString());
            }
        }

        private List<IScheduleTrigger> GetTriggers(ITaskExecutionContext context)
        {
            // Caps the catch-up at 11 past trigger times, counting from 10 down to 0, so a long
            // outage cannot replay an unbounded backlog.
            int iMaxLogRetrieval = 10;
            var triggers = new List<IScheduleTrigger>();
            var historyAwareTrigger = (IHistoryAwareSchedulerTrigger)context.Trigger;

            // go back in history until we find the last execution
            // to date. If someone was offline and the trigger
            // was triggered in this time we need to reset the 
            // date for that time too.
            while (historyAwareTrigger != null
                && context.TaskDescription.LastExecuted < m_trimMS(historyAwareTrigger.TriggerTime)
                    && iMaxLogRetrieval >= 0)
            {
                // Times still in the future are skipped but still walked past, so only resets that
                // are actually due get run.
                if(m_trimMS(historyAwareTrigger.TriggerTime) <= DateTime.UtcNow)
                    triggers.Add(historyAwareTrigger);

                historyAwareTrigger = historyAwareTrigger.Previous();
                iMaxLogRetrieval--;
            }

            // The walk collects newest first, so the list is reversed to replay resets in the
            // order they fell due.
            triggers.Reverse();
            return triggers;
        }

        /// <summary>
        /// Drops sub-second ticks so a trigger time that differs from LastExecuted only by
        /// milliseconds does not count as missed. For example, 12:00:00.750 becomes 12:00:00.
        /// </summary>
        private DateTime m_trimMS(DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Kind);
        }

        protected virtual void ProcessTriggers(int iAccumulatorTypeID, List<IScheduleTrigger> listTriggers)
        {
            // Login as system user.
            GateUser user = new GateUser();
            user.LoadByUsername(User.SYSTEM_USERNAME);

            // hack in system user.
            var am = new Privitix.Directory.AuthenticationManager();
            // The reset commands run under a system user session made here, because this scheduled
            // context has no logged-in user.
            am.CreateSession(user, null);

            var clientDirect = new WelmeRel.Online.Net.Direct.WelmeRelClientDirect();
            clientDirect.Connect(user);

            foreach (var trigger in listTriggers)
            {
                // One reset is sent for each missed trigger, each carrying its own trigger time,
                // so each reset is dated to the time it should have run.
                clientDirect.CmdToServer(new ResetAccumulatorCmdBuilder(iAccumulatorTypeID, trigger.TriggerTime)); 
            }

            clientDirect.Disconnect();
        }

        #endregion
    }
}
