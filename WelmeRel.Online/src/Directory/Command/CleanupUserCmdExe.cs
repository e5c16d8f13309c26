/*
 * Deletes a user and everything stored under that user's ID, run as an outgoing system command.
 * DoProcessSentence collects the user ID and name from FRVAL sentences. Commit then checks edit
 * rights, loads the user, signals its deletion and runs the removal steps in a fixed order: track
 * data, accumulators, events, messages, latest records, queued commands, notes, plugin handlers,
 * the user row, and driver statuses. Each step reports progress under the next step number and
 * flushes it at once. The bulk tables are cleared in batches of COMMIT_SIZE rows, with a short
 * sleep between batches, until a batch removes nothing.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Threading;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online.Accumulator;
using WelmeRel.Online.Accumulator.Command;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Event;
using WelmeRel.Online.Message;
using WelmeRel.Tracks;
using NLog;
using Privitix.ObjectEvent;
using WelmeRel.Online.Event.Command;
using WelmeRel.Notes;
using WelmeRel.Notes.Directory;
using WelmeRel.Online.DriverID;

#endregion

namespace WelmeRel.Online.Directory.Command
{
    /// <summary>
    /// Removes a user and the data belonging to it.
    /// </summary>
    [Loadable(Installable = true, Description = @"Executes cleanup operations on data belonging to a user")]
    public class CleanupUserCmdExe : OutgoingSystemCmd
    {
        /// <summary>
        /// Rows removed per batch by the batched removers. The progress text multiplies the batch
        /// index by this value, so batch 4 shows 4 * 250 = 1000.
        /// </summary>
        private static readonly int COMMIT_SIZE = 250;
        /// <summary>
        /// Milliseconds slept after each non-empty batch before the next batch is requested.
        /// </summary>
        private static readonly int COMMIT_SLEEP = 10;
        private int m_iUserID;
        private String m_strUsername;

        // Returns false because we don't want to send back acks for this command
        public override bool RequiresAck
        {
            get
            {
                return false;
            }
        }

        public override QueueExecuteMode QueueExecuteMode
        {
            // We don't want to execute this command on the cmdqueue thread
            get
            {
                return QueueExecuteMode.ForceSync;
            }
        }

        public override void Begin()
        {
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frval = new FRVAL(sentence);

                // Names are compared in lower case, so UserID and userid both match; other FRVAL
                // names and non-FRVAL sentences are ignored. int.Parse throws on a non-numeric
                // value, and without a userid sentence the ID stays 0.
                if (frval.Name.ToLowerInvariant() == @"userid")
                {
                    m_iUserID = int.Parse(frval.Value);
                }
                else if (frval.Name.ToLowerInvariant() == @"username")
                {
                    m_strUsername = frval.Value;
                }
            }
        }

        public override void Rollback()
        {
        }

        public override string Name
        {
            get { return @"_CleanupUser"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }

        /// <summary>
        /// Performs the different operations.
        /// </summary>
        public override void Commit()
        {
            // The permission check runs before anything is loaded or changed, so a denied caller
            // leaves all data in place.
            AssertEditUsers(m_iUserID, true);

            GateUser gUser = new GateUser();
            gUser.LoadByID(m_iUserID);

            // Fixed step total given to the opening and closing progress reports.
            int iSteps = 10;

            UpdateProgress(0, iSteps, "Cleanup User started", null);
            DoFlushProgress();

            ObjectEventManager mgr = new ObjectEventManager();
            // Listeners get the DELETED signal with the still-loaded user before any of its data
            // is removed.
            mgr.Signal(new GateUserEventPublisher(gUser.ID), GateUserEventPublisher.DELETED, gUser);

            // Dependent data is removed first, and the user row itself only later in RemoveUser.
            RemoveTrackData(gUser);
            RemoveAccumulators(gUser);
            RemoveGateEvents(gUser);
            RemoveGateMessages(gUser);
            RemoveGateRecordLatest(gUser);
            RemoveCommandQueueItems(gUser);

            RemoveNotes(gUser);

            // Cleanup implementations in External extensions.
            RunCleanupHandlers(gUser);

            RemoveUser(gUser);

            // Driver statuses are cleaned after the user row has already been removed; this step
            // uses only the ID.
            m_CleanupDriverStatus(gUser);

            UpdateProgress(iSteps, iSteps, "User removed", null);
            DoFlushProgress();

            base.Commit();
        }

        protected virtual void RemoveTrackData(GateUser gUser)
        {
            // Takes the step after StepCurrent; the per-track messages below keep this step number
            // and change only the text.
            int iStep = StepCurrent + 1;
            UpdateProgress(iStep, StepMax, "Remove track data", null);
            DoFlushProgress();

            var r = new TrackInfoReader();
            // Copied into a list so the track count is known for the "n/total" progress text.
            var tracks = new List<TrackInfoBag>(r.GetTrackInfoByUser(gUser.ID));
            int iTracks = tracks.Count;
            int iTrack = 0;
            foreach (TrackInfoBag tib in tracks)
            {
                UpdateProgress(iStep, StepMax, string.Format("Remove track data {0}/{1}", ++iTrack, iTracks), null);
                DoFlushProgress();

                var ti = new TrackInfo();
                ti.LoadByID(tib.ID);

                // The stored data of each track is cleaned before its TrackInfo row is marked
                // removed and written with Update.
                TrackDataWriter.CleanupTrackInfo(ti);

                ti.Remove();
                ti.Update();
            }
        }

        protected virtual void RemoveAccumulators(GateUser gUser)
        {
            int iStep = StepCurrent + 1;
            UpdateProgress(iStep, StepMax, "Remove accumulator data", null);
            DoFlushProgress();

            var r = new AccumulatorReader();
            var accs = new List<Accumulator.Accumulator>(r.GetByUserID(gUser.ID));
            int iCount = accs.Count;
            int iCurrCount = 0;
            foreach (Accumulator.Accumulator acc in accs)
            {
                UpdateProgress(iStep, StepMax, string.Format("Remove accumulator data {0}/{1}", ++iCurrCount, iCount), null);
                DoFlushProgress();

                // Each accumulator is flagged Deleted and saved before CleanupAccumulator clears
                // its data by ID.
                acc.Deleted = true;
                acc.Update();
                CleanupAccumulatorCmdExe.CleanupAccumulator(acc.ID);
            }
        }

        protected virtual void RemoveGateMessages(GateUser gUser)
        {
            int iStep = StepCurrent + 1;
            UpdateProgress(iStep, StepMax, "Remove GateMessages", null);
            DoFlushProgress();

            int iDeleted = 0;
            int iLastCommit = 0;
            // The loop ends once a call removes no rows. iLastCommit counts finished batches and
            // only feeds the progress text.
            while ((iDeleted = GateMessageWriter.RemoveGateMessages(gUser.ID, COMMIT_SIZE)) > 0)
            {
                Thread.Sleep(COMMIT_SLEEP);

                // Progress is flushed on batches 0, 4, 8 and so on. The figure is the number of
                // rows removed before the current batch, so batch 4 reports 1000.
                if (iLastCommit % 4 == 0)
                {
                    UpdateProgress(iStep, StepMax, string.Format("Remove GateMessages {0}", iLastCommit * COMMIT_SIZE), null);
                    DoFlushProgress();
                }

                iLastCommit++;
            }
        }

        public virtual void RemoveGateRecordLatest(GateUser user)
        {
            // DateTime.MinValue to MaxValue spans every period, so all latest records of the user
            // are removed; this step sends no progress report.
            WelmeRel.Online.Message.GateMessageRecordLatestWriter.RemoveGateRecordLatestByPeriod(user.ID, DateTime.MinValue, DateTime.MaxValue);
        }

        protected virtual void RemoveCommandQueueItems(GateUser gUser)
        {
            int iStep = StepCurrent + 1;
            UpdateProgress(iStep, StepMax, "Remove CommandQueue Items", null);
            DoFlushProgress();

            int iDeleted = 0;
            int iLastCommit = 0;
            // Same batched pattern as RemoveGateMessages, with the removal done by
            // CmdQueueCleanup.
            CmdQueueCleanup cleaner = new CmdQueueCleanup();
            while ((iDeleted = cleaner.RemoveCommandsByUser(gUser.ID, COMMIT_SIZE)) > 0)
            {
                Thread.Sleep(COMMIT_SLEEP);

                if (iLastCommit % 4 == 0)
                {
                    UpdateProgress(iStep, StepMax, string.Format("Remove CommandQueue Items {0}", iLastCommit * COMMIT_SIZE), null);
                    DoFlushProgress();
                }

                iLastCommit++;
            }
        }

        protected virtual void RemoveNotes(GateUser gUser)
        {
            int iStep = StepCurrent + 1;
            UpdateProgress(iStep, StepMax, "Remove Notes", null);
            DoFlushProgress();

            int iDeleted = 0;
            int iLastCommit = 0;
            // Only notes of type User are removed in this loop. The note-user links are removed in
            // the second loop.
            while ((iDeleted = NoteWriter.RemoveNotes(gUser.ID, NoteType.User, COMMIT_SIZE)) > 0)
            {
                Thread.Sleep(COMMIT_SLEEP);

                if (iLastCommit % 4 == 0)
                {
                    UpdateProgress(iStep, StepMax, string.Format("Remove Notes {0}", iLastCommit * COMMIT_SIZE), null);
                    DoFlushProgress();
                }

                iLastCommit++;
            }

            // The counter is reset so that the note-user progress figures start again from 0.
            iLastCommit = 0;
            while ((iDeleted = NoteUserWriter.RemoveNoteUser(gUser.ID, COMMIT_SIZE)) > 0)
            {
                Thread.Sleep(COMMIT_SLEEP);

                if (iLastCommit % 4 == 0)
                {
                    UpdateProgress(iStep, StepMax, string.Format("Remove Notes Users {0}", iLastCommit * COMMIT_SIZE), null);
                    DoFlushProgress();
                }

                iLastCommit++;
            }
        }


        public virtual void RemoveGateEvents(GateUser gUser)
        {
            int iStep = StepCurrent + 1;
            UpdateProgress(iStep, StepMax, "Remove Events", null);
            DoFlushProgress();

            // Gate events are removed in a single call; the generic events below are then removed
            // in batches.
            GateEventWriter.RemoveEventsByUser(gUser.ID);

            int iDeleted = 0;
            int iLastCommit = 0;
            while ((iDeleted = EventWriter.RemoveEventsByUser(gUser.ID, COMMIT_SIZE)) > 0)
            {
                Thread.Sleep(COMMIT_SLEEP);

                if (iLastCommit % 4 == 0)
                {
                    UpdateProgress(iStep, StepMax, string.Format("Remove Events {0}", iLastCommit * COMMIT_SIZE), null);
                    DoFlushProgress();
                }

                iLastCommit++;
            }
        }

        private void RunCleanupHandlers(GateUser gUser)
        {
            int iStep = StepCurrent + 1;
            UpdateProgress(iStep, StepMax, "Run user cleanup handlers", null);
            DoFlushProgress();
            
            TypeCollection TC = new TypeCollection();
            // Every loaded type derived from CleanupUserHandler is created and handed the user ID,
            // so extensions remove their own data before the user row goes.
            TC.LoadByBaseType(typeof(CleanupUserHandler));
            foreach (LoadableType LT in TC)
            {
                CleanupUserHandler CUH = TypeManager.Load(LT) as CleanupUserHandler;
                // Types that TypeManager.Load does not return as a CleanupUserHandler are skipped.
                if (CUH != null)
                {
                    CUH.CleanupUser(gUser.ID);
                }
            }
        }
        
        public virtual void RemoveUser(GateUser gUser)
        {
            // The step number is taken before the removal, but progress is reported only after
            // t.Commit returns.
            int iStep = StepCurrent + 1;
            // Removes the owner of this data
            using (AutoTransaction t = new AutoTransaction())
            {
                gUser.Remove();
                gUser.Update();

                t.Commit();

                UpdateProgress(iStep, StepMax, "User removed", null);
                DoFlushProgress();
            }
        }

        private void m_CleanupDriverStatus(GateUser gUser)
        {
            int iStep = StepCurrent + 1;
            UpdateProgress(iStep, StepMax, "Run cleanup for driver statuses", null);
            DoFlushProgress();
            
            DriverIDStatusWriter.CleanupUser(gUser.ID);
        }

        #region Logging Member Variables

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        #endregion
    }
}
