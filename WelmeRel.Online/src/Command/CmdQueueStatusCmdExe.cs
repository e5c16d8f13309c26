/*
 * Answers a status query for a device command queue with the fields of its newest item. Begin
 * rejects the caller before any work, and Commit reads queue type, queue ID and SendACK from the
 * FRCMD parameters. Commit then looks up the queue and its latest item and adds one FRVAL per
 * field to a RetBuilder. That RetBuilder goes back over NmeaConnection.
 */
using System;
using NLog;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Reflection;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Command
{
	// $CMD,_CmdQueueStatus,AppID,1,SendACK,1,QueueType,QueueID
	[Loadable(Installable=true, Description="Returns command status for specified object.")]
	public class CmdQueueStatusCmdExe : IncomingCmd 
	{
		/// <summary>
		/// Shared by all instances; it only records a queue ID that cannot be parsed.
		/// </summary>
		private static Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();		
		
		/// <summary>
		/// Refuses every user but SYSTEM before any processing.
		/// </summary>
		public override void Begin()
		{
			if (NmeaConnection.GateUser.Username != User.SYSTEM_USERNAME)
			{
				throw new AuthenticationException(string.Format("Only SYSTEM can execute this command - {0}", this));
			}		
		}
		
		protected override void DoProcessSentence(Sentence sentence)
		{
		}
		
		public override void Commit()
		{
			RetBuilder ret = new RetBuilder(FRCMD.Command, ParameterType.Nmea);
			
			string strQueueType	= FRCMD.GetParameter(0);
			string strQueueID	= FRCMD.GetParameter(1);
			string strSendACK	= FRCMD.GetParameter(2);
			// The type is matched case-insensitively, so "Device" passes, but SendACK must be
			// exactly "1"; anything else throws.
			if (String.Compare(strQueueType, "device", StringComparison.InvariantCultureIgnoreCase) == 0 && strSendACK == "1")
			{
				// A parse failure is only logged; iQueueID stays 0 and the lookup still runs.
				int iQueueID;
				if (!int.TryParse(strQueueID, out iQueueID))
				{
					m_nlog.Error("Failed to parse device id '{0}'", strQueueID);
				}
				
				// A missing queue throws NotFoundException, which is swallowed, so the reply goes
				// out with no values.
				try
				{
                    CmdQueue cmdQueue = CmdQueue.GetQueue(iQueueID);
                    // Only the latest item of the device queue is reported.
                    CmdQueueItem item = cmdQueue.GetLatestItem(iQueueID) as CmdQueueItem;
					if (item != null)
					{
						// Convert.ToInt32 turns the item ID into an int for the reply value.
						ret.AddRetSentence(new FRVAL("QueueItemId", Convert.ToInt32(item.ID)));
						ret.AddRetSentence(new FRVAL("StepCurrent", item.StepCurrent));
						ret.AddRetSentence(new FRVAL("StepMax", item.StepMax));
						ret.AddRetSentence(new FRVAL("StepDesc", item.StepDesc));
						// Activity reports the time of the last delivery attempt.
						ret.AddRetSentence(new FRVAL("Activity", item.TimestampLastTry));
						ret.AddRetSentence(new FRVAL("Status", item.DeliveryStatus.ToString()));
						ret.AddRetSentence(new FRVAL("Command", item.GateCommandName));
						ret.AddRetSentence(new FRVAL("ErrorDesc", item.ErrorDesc));
						ret.AddRetSentence(new FRVAL("CustomState", item.CustomState));
					}
				}
				catch (NotFoundException)
				{
				}
			}
			else
			{
				// Thrown before the reply is sent, so an unsupported request gets no reply from
				// this method.
				throw new ArgumentException("Queue not supported");
			}
			
			// The reply is always sent, empty when no item was found.
			NmeaConnection.WelmeRelToProtocol(ret);
		}
		
		public override void Rollback()
		{
		}
		
		public override string Name
		{
			get { return "_CmdQueueStatus"; }
		}

		public override string Namespace
		{
			get { return "WelmeRel"; }
		}
	}
}
