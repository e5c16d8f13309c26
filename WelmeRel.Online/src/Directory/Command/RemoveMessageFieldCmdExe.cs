/*
 * Removes the message field given by its MsgFieldID. Commit looks the field up and demands a
 * privilege chosen by the field's Kind. It then marks the field deleted in its own transaction and
 * sends a CleanupMessageField command, routed to the _BACKGROUND device of the command user, to
 * clear the stored data. Any failure in those steps or in base.Commit is rethrown as
 * GateCmdException.
 */
#region Using Directives

using System;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Online.Command;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Event;
using NLog;

#endregion

namespace WelmeRel.Online.Directory.Command
{
	/// <summary>
	/// Summary description for RemoveMessageFieldCmdExe.
	/// </summary>
	[Privitix.Reflection.Loadable(Installable=true, Description="Removes a MessageField.")]
	public class RemoveMessageFieldCmdExe : SystemCmd
	{
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        #region Sentence Properties

        private int m_iMsgFieldID;

		#endregion

		public override void Begin()
		{
		}

		protected override void DoProcessSentence(Sentence sentence)
		{
			if(FRVAL.IsFRVAL(sentence))
			{
				FRVAL frVal = new FRVAL(sentence);

                if(frVal.IsName("MsgFieldID"))
				{
					// int.Parse throws on a non-numeric value; without this sentence the id stays
					// 0.
					m_iMsgFieldID = int.Parse(frVal.Value); 
				}
			}
		}

		public override void Commit()
		{
            Privitix.Message.MessageFieldReader reader = new Privitix.Message.MessageFieldReader();
            // Valid message?
            Privitix.Message.MessageField? field = reader.FindMessageField(m_iMsgFieldID);
            // An unknown id raises ArgumentException before the try block, so it is not wrapped as
            // GateCmdException.
            if (!field.HasValue)
                throw new System.ArgumentException("Invalid MsgFieldID = " + m_iMsgFieldID);
            
            // Ensure user has correct permissions
            if (field.Value.Kind == "accumulator")
                AssertApplicationPrivileges(new string[] { "_EditAccumulatorType" });
            else if (field.Value.Kind == "links")
                AssertApplicationPrivileges(new string[] { "_EditLinkNamespace" });
            else
                AssertApplicationPrivileges(new string[] { "_SiteAdminUILogin" });

			// The deleted flag is committed before the cleanup command is sent, so the field stays
			// marked deleted even if the sending step throws.
			try
			{
                // Free the messagefield
                FreeMsgField(m_iMsgFieldID);

                CleanUpMsgField(m_iMsgFieldID);

				base.Commit();
			}
			catch (Exception e)
			{
				throw new GateCmdException("Error executing _RemoveMessageField", e);
			}
		}

        /// <summary>
        /// Marks the message field as deleted.
        /// </summary>
        /// <param name="iMsgFieldID"></param>
        protected virtual void FreeMsgField(int iMsgFieldID)
        {
			using (AutoTransaction t = new AutoTransaction())
			{
				Privitix.Message.MessageFieldWraperWriter mfWriter = new Privitix.Message.MessageFieldWraperWriter();
				mfWriter.LoadByID(iMsgFieldID);
				mfWriter.Deleted = true;
				mfWriter.Update();
				t.Commit();
			}
		}

        /// <summary>
        /// Sends a command that cleans up the data stored for the message field.
        /// </summary>
        /// <param name="iMsgFieldID"></param>
        protected virtual void CleanUpMsgField(int iMsgFieldID)
        {
			GateUser gUser = new GateUser();
            // The sending connection uses the current session user, reloaded as a GateUser by
            // username.
            gUser.LoadByUsername(Privitix.Directory.Session.CurrentSession.User.Username);

			GateUser handleDataUser = new GateUser();
			handleDataUser.LoadByUsername(Privitix.Directory.User.CMD_USERNAME);
			Device handleDataDev = new Device();
			handleDataDev.LoadByNameAndOwner("_BACKGROUND", handleDataUser);

			// Should user be used or not?
			WelmeRelClientDirect cmdClient = new WelmeRelClientDirect();
			cmdClient.Connect(gUser);

			// The route names the background device and the application of the current session.
			cmdClient.CmdToServer(new CleanupMessageFieldCmdBuilder(iMsgFieldID, new Privitix.Nmea.ROUTE("device", handleDataDev.ID.ToString(), "tcp", Privitix.Directory.Session.CurrentSession.ApplicationID ) ) );

			// Disconnects the connection to GataManager.
			cmdClient.Disconnect();
        }

		public override void Rollback()
		{
		}

		/// <summary>
		/// Command identifier.
		/// </summary>
		public override string Name
		{
			get{return "_RemoveMessageField";}
		}

		public override string Namespace
		{
			get{return "WelmeRel";}
		}

		public override bool Outgoing
		{
			get{return false;}
		}

	}
}
