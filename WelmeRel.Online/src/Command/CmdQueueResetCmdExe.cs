/*
 * Handles an admin command that resets a device's SMS provider queue, its command queue, or both.
 * It checks the site-admin privilege first. It then reads the queue type, the ID, an ACK flag and
 * an optional target from parameters 0 to 3. All of the work happens in Commit.
 */
using System;
using Privitix.Directory;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online.DAO;
using Privitix.DAO;

namespace WelmeRel.Online.Command
{
	//$CMD,_CmdQueueReset,AppID,1,SendACK,1,QueueType,QueueID
	[Loadable(Installable=true, Description="Resets command queue for specified object.")]
	public class CmdQueueResetCmdExe : IncomingCmd 
	{
		public override void Begin()
		{
			
		}
		
		protected override void DoProcessSentence(Sentence sentence)
		{
		}
		
		public override void Rollback()
		{
		}
		
		public override void Commit()
		{
			AssertApplicationPrivileges(new string[] { "_SiteAdminUILogin" });
			
			string strQueueType	= FRCMD.GetParameter(0);
			string strQueueID	= FRCMD.GetParameter(1);
			string strSendACK	= FRCMD.GetParameter(2);
			string strParam3	= FRCMD.GetParameter(3);
			// Accepted only when the type is "device" (in any case), parameter 2 is exactly "1",
			// and parameter 3 is empty, "Commands" or "SMS". For example, device,17,1 resets both
			// queues of device 17, and device,17,1,SMS resets only the provider queue.
			if (String.Compare(strQueueType, "device", StringComparison.InvariantCultureIgnoreCase) == 0 && strSendACK == "1" && 
				(String.IsNullOrEmpty(strParam3) 
				|| String.Compare(strParam3, "Commands", StringComparison.InvariantCultureIgnoreCase) == 0
				|| String.Compare(strParam3, "SMS", StringComparison.InvariantCultureIgnoreCase) == 0
				))
			{
				// int.Parse throws FormatException on a non-numeric ID before any queue is reset.
				int iQueueID = int.Parse(strQueueID);
				GateApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();

				if (String.IsNullOrEmpty(strParam3) || String.Compare(strParam3, "SMS", StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					app.ProviderManager.ResetQueue(iQueueID);
				}
				if (String.IsNullOrEmpty(strParam3) || String.Compare(strParam3, "Commands", StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					try
					{
                        CmdQueue cmdQueue = CmdQueue.GetQueue(iQueueID);
						cmdQueue.ResetQueue(iQueueID);
					}
					catch (NotFoundException)
					{
					}
				}
			}
			else
			{
				throw new ArgumentException("Queue not supported");
			}
			
			base.Commit();
		}
		
		public override string Name
		{
			get { return "_CmdQueueReset"; }
		}

		public override string Namespace
		{
			get { return "WelmeRel"; }
		}
	}
}
