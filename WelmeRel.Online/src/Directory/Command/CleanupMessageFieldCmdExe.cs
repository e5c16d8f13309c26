/*
 * Deletes a message field that is already marked deleted, together with its stored message data,
 * when the "_CleanupMessageField" command commits. The privilege required depends on the field's
 * kind: accumulator fields need "_EditAccumulatorType", all others "_SiteAdminUILogin". Data rows
 * are removed first, in batches, and the field record goes afterwards in its own transaction.
 */
using System.Collections.Generic;
using Privitix.Nmea;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Message;
using NLog;
using Privitix.Reflection;
using Privitix.Message;
using System.Threading;
using Privitix.DAO;

namespace WelmeRel.Online.Directory.Command
{
	[LoadableAttribute( Installable=true, Description="Executes cleanup operations on data related to a message field" )]
	public class CleanupMessageFieldCmdExe : OutgoingSystemCmd
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		private int m_iMsgFieldID;

		/// <summary>
		/// COMMIT_SIZE is the number of rows per delete batch; COMMIT_SLEEP is the pause between
		/// batches, in milliseconds.
		/// </summary>
		private static readonly int COMMIT_SIZE = 500;
		private static readonly int COMMIT_SLEEP = 20;		
		
		#region Overridables
		public override bool RequiresAck
		{
			get { return false; }
		}

		public override QueueExecuteMode QueueExecuteMode
		{
			get { return QueueExecuteMode.ForceAsync; }
		}

		public override void Begin()
		{
		}

		protected override void DoProcessSentence( Sentence sentence )
		{
			if( FRVAL.IsFRVAL( sentence ) )
			{
				FRVAL FRVAL = new FRVAL( sentence );

				if( FRVAL.IsName( "MsgFieldID" ) )
				{
					// int.Parse throws on an empty or non-numeric id.
					m_iMsgFieldID = int.Parse( FRVAL.Value );
				}
			}
		}

		public override void Commit()
		{
			MessageFieldWraperWriter mfw = new MessageFieldWraperWriter();
			mfw.LoadMarkedDeletedByID( m_iMsgFieldID );
			if( mfw.Kind == "accumulator" ) AssertApplicationPrivileges( "_EditAccumulatorType" );
			else AssertApplicationPrivileges( "_SiteAdminUILogin" );

			RemoveMessageFieldData( m_iMsgFieldID );
			RemoveMessageField( m_iMsgFieldID );

			base.Commit();
		}

		protected virtual void RemoveMessageFieldData( int iMsgFieldID )
		{
			int iNrRemovedRows = 0;
			// Each call deletes up to COMMIT_SIZE rows, and the loop sleeps COMMIT_SLEEP
			// milliseconds between calls until a call removes nothing. For example, 1200 rows take
			// calls removing 500, 500, 200 and 0, with three sleeps.
			while( ( iNrRemovedRows = GateMessageWriter.RemoveGateMessageRecords( m_iMsgFieldID, COMMIT_SIZE ) ) > 0 )
			{
				Thread.Sleep( COMMIT_SLEEP );
			}
		}

		protected virtual void RemoveMessageField( int iMsgFieldID )
		{
			using( AutoTransaction autoTransaction = new AutoTransaction() )
			{
				MessageFieldWraperWriter fieldWriter = new MessageFieldWraperWriter();
				fieldWriter.LoadMarkedDeletedByID( iMsgFieldID );
				fieldWriter.Remove();
				fieldWriter.Update();

				autoTransaction.Commit();
			}
		}

		public override void Rollback()
		{
		}


		public override string Name
		{
			get { return "_CleanupMessageField"; }
		}

		public override string Namespace
		{
			get { return "WelmeRel"; }
		}

		#endregion Overridables
	}
}
