/*
 * Handles an incoming _JobStatus command in the WelmeRel namespace by turning two fields of its
 * sentence into a job assignment state string and forwarding it as a gate message. Commit reads
 * the job id and the result and joins them, then hands the string to m_RouteGateMessage. That
 * method picks the protocol namespace from the connection, looks up the JobAssignmentState message
 * field in it and routes one record through the same connection. Begin, Rollback and
 * DoProcessSentence are empty, so all of the work happens in Commit.
 */
using System;
using Privitix.Reflection;
using Privitix.Message;

using Privitix.Nmea;
using Privitix.DAO;
using Privitix.Geo;

using WelmeRel.Dispatch;
using WelmeRel.Dispatch.DAO;

using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;

using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Message;
using WelmeRel.Online.Reporting;
using WelmeRel.Reporting.v3;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Net.Sockets;
using System.Xml.Serialization;


namespace WelmeRel.Dispatch.Command
{
    [Loadable(Installable = true, Description = "_JobStatus")]
    public class JobStatusCmdExe : WelmeRel.Online.Command.IncomingCmd
    {
        public override void Begin()
        {
        }

        public override string Name
        {
            get
            {
                return "_JobStatus";
            }
        }

        public override string Namespace
        {
            get
            {
                return "WelmeRel";
            }
        }

        public override void Commit()
        {
            // Field 4 holds the job id. A non-numeric value makes Convert.ToInt32 throw here,
            // before anything is routed or base.Commit runs.
            int iJobId = Convert.ToInt32( FRCMD.ToSentence().GetField(4) );
            string strResult = FRCMD.ToSentence().GetField(5);
            // Example: field 4 "42" and field 5 "X" give "42_X".
            string strJobAssignmentState = iJobId + "_" + strResult;

            m_RouteGateMessage(strJobAssignmentState);
            base.Commit();
        }

        private void m_RouteGateMessage(string strJobAssignmentState)
        {
            string strProtocol = null;

            if (this.NmeaConnection is DirectConnection)
            {
                DirectConnection conn = (DirectConnection)this.NmeaConnection;
                // A direct connection without a slave protocol id leaves strProtocol null, and the
                // check below then sends nothing.
                if (conn.SlaveProtocolID != null)
                {
                    strProtocol = conn.SlaveProtocolID;
                }
            }
            else
            {
                strProtocol = this.NmeaConnection.Protocol.MessageNamespaceName;
            }

            if (!string.IsNullOrEmpty(strProtocol))
            {
                MessageNamespace ns = MessageNamespace.GetMessageNamespace(strProtocol);
                MessageFieldReader reader = MessageFieldReader.GetReader();
                MessageField? field = reader.FindMessageField("JobAssignmentState", ns);
                // If the namespace defines no JobAssignmentState field, the state is dropped
                // without an error.
                if (field.HasValue)
                {
                    GateMessageWriter writer = new GateMessageWriter(this.NmeaConnection.Device, null);
                    GateMessageRecord record = GateMessageRecord.NewRecord(field.Value, strJobAssignmentState);
                    writer.AddRecord(record);
                    this.NmeaConnection.RouteGateMessage(writer);
                }
            }
        }

        public override void Rollback()
        {
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
        }
    }
}
