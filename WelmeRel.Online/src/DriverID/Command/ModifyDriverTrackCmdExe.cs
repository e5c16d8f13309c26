/*
 * Executes the "_ModifyDriverTrack" command, whose Name matches the command name the builders put
 * on the message. It collects the named FRVAL fields one sentence at a time. Commit then sets or
 * clears a vehicle's default driver through DriverManager. Begin and Rollback do nothing, so no
 * data changes before Commit.
 */
using System;
using Privitix.Message;
using Privitix.Nmea;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Directory;
using Privitix.Directory;
using Privitix.Reflection;
using NLog;
using WelmeRel.Tracks;
using WelmeRel.Online.DriverID;

namespace WelmeRel.Online.DriverID.Command
{
    [Loadable(Installable = true)]
    public class ModifyDriverTrackCmdExe : OutgoingSystemCmd
    {
        static NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Filled by DoProcessSentence. A field whose sentence never arrives keeps its default
        /// (null, 0 or DateTime.MinValue) when Commit runs.
        /// </summary>
        string m_strOperation;
        int m_iApplicationID;
        int m_iVehicleID;
        int m_iDriverID;
        DateTime m_dtFrom;
        DateTime m_dtTo;

        public override bool RequiresAck
        {
            get { return false; }
        }

        public override QueueExecuteMode QueueExecuteMode
        {
            get { return QueueExecuteMode.ForceSync; }
        }

        public override string Name
        {
            get { return "_ModifyDriverTrack"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            // Sentences that are not FRVAL, and FRVALs with other names, are ignored. A repeated
            // name overwrites the earlier value.
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL fval = new FRVAL(sentence);
                if (fval.IsName("Operation"))
                {
                    m_strOperation = fval.Value;
                }
                else if (fval.IsName("ApplicationID"))
                {
                    m_iApplicationID = (int)FRVAL.ToValue(fval.Value, typeof(int));
                }
                else if (fval.IsName("VehicleID"))
                {
                    m_iVehicleID = (int)FRVAL.ToValue(fval.Value, typeof(int));
                }
                else if (fval.IsName("DriverID"))
                {
                    m_iDriverID = (int)FRVAL.ToValue(fval.Value, typeof(int));
                }
                else if (fval.IsName("From"))
                {
                    m_dtFrom = (DateTime)FRVAL.ToValue(fval.Value, typeof(DateTime));
                }
                else if (fval.IsName("To"))
                {
                    m_dtTo = (DateTime)FRVAL.ToValue(fval.Value, typeof(DateTime));
                }
            }
        }
        public override void Begin()
        {
        }

        public override void Commit()
        {
            // The operation is matched ignoring case, so "set" or "SET" also select
            // SetDefaultDriver. A null or unrecognised operation only logs an error.
            if (string.Compare(this.m_strOperation, "Set", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                new DriverManager().SetDefaultDriver(m_iApplicationID, this.m_iVehicleID, this.m_iDriverID, this.m_dtFrom, this.m_dtTo);
            }
            else if (string.Compare(this.m_strOperation, "Clear", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                new DriverManager().ClearDefaultDriver(m_iApplicationID, this.m_iVehicleID, this.m_iDriverID, this.m_dtFrom, this.m_dtTo);
            }
            else
            {
                m_nlog.Error("Unknown operation: " + this.m_strOperation);
            }

            // base.Commit runs after every branch, including the unknown-operation case.
            base.Commit();
        }
        public override void Rollback()
        {
        }
    }
}
