/*
 * Runs an outgoing command that sends a notification to a device and requires an acknowledgement.
 * DoProcessSentence receives the parameters as FRVAL sentences and stores them in fields. Commit
 * and PendingCommit both call DoCommit, which builds a notify command from the stored values and
 * sends it over the outgoing connection. When PendingCommit gets an FRRET reply for _Notify,
 * DoCommit returns true without sending again.
 */
using System;

using Privitix.Nmea;
using Privitix.Reflection;

using WelmeRel.Online.Message;
using WelmeRel.Online.Command;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Net;

namespace WelmeRel.Online.Directory.ReferenceDevice.Command
{
	/// <summary>
	/// Sends a notification to a device
	/// </summary>
	
	[LoadableAttribute(Installable = true, Description = "_SendNotification outgoing for WelmeRel protocol")]
	public class SendNotificationCmdExe : OutgoingCmd
	{
		#region private variables
                /// <summary>
                /// -1 means no urgency was given. DoCommit adds urgency only for values above -1,
                /// so 0 is still sent.
                /// </summary>
                private int m_iUrgency = -1;
                private bool m_bUnique = false;
		private string m_strURL;
		private string m_strMessage;
		private string m_strCategory;
		private string m_strTitle;
		#endregion

		#region public methods

		public override bool RequiresAck {
			get {
				return true;
			}
		}

		public override void Begin() {
		}

		protected override void DoProcessSentence(Sentence sentence) {
			if (FRVAL.IsFRVAL(sentence)) {
				FRVAL frval = new FRVAL(sentence);
				switch (frval.Name) {
					case "Url":
						m_strURL = frval.Value;
						break;
					case "Message":
						m_strMessage = frval.Value;
						break;
					case "Title":
						m_strTitle = frval.Value;
						break;
					case "Category":
						m_strCategory = frval.Value;
						break;
					case "Urgency":
						m_iUrgency = Privitix.Nmea.Parser.ParseNmeaInt(frval.Value);
						break;
					case "Unique":
						m_bUnique = Privitix.Nmea.Parser.ParseNmeaBool(frval.Value);
						break;
					// Unknown parameter names are ignored without error.
					default:
						break;
				}
			}
		}

		public override void Commit() {
			// No device data is passed here, so this path is the initial send rather than an
			// acknowledgement check.
			DoCommit(null, null);
			base.Commit();
		}

		public override bool PendingCommit(object oDeviceData, string strCustomState) {
			return DoCommit(oDeviceData, strCustomState);
		}

		protected virtual bool DoCommit(object oDeviceData, string strCustomState) {
			bool retVal = false;
			NmeaConnection nc = null;
			try {
				// Reading OutgoingConnection can throw GateCmdException. That case is treated as
				// having no connection, and DoCommit then returns false without sending.
				nc = OutgoingConnection;
			}
			catch (GateCmdException) {
				// we don't have an outconnection
			}

			if (nc != null) {
				Sentence sen = oDeviceData as Sentence;
				// An FRRET reply that names _Notify is the device's acknowledgement, so the
				// command counts as done.
				if (FRRET.IsFRRET(sen) && new FRRET(sen).Command == "_Notify")
					return true;

				// URL and Message are both required. If either is missing, the exception is thrown
				// before anything is sent.
				if (string.IsNullOrEmpty(m_strMessage) || string.IsNullOrEmpty(m_strURL)) {
					throw new ArgumentException("Missing argument [URL, Message]");
				}

				// The route targets this command's client device over tcp.
				var notifyBuilder = new NotifyCmdBuilder(new ROUTE("device", ClientDeviceID.ToString(), "tcp"), m_strURL, m_strMessage);
				// Category, title, urgency and uniqueness are optional and are added only when
				// they were set.
				if (!string.IsNullOrEmpty(m_strCategory))
					notifyBuilder = notifyBuilder.AddCategory(m_strCategory);
				if (!string.IsNullOrEmpty(m_strTitle))
					notifyBuilder = notifyBuilder.AddTitle(m_strTitle);
				if (m_iUrgency > -1)
					notifyBuilder = notifyBuilder.AddUrgency(m_iUrgency);
				if (m_bUnique)
					notifyBuilder.MakeUnique();

				nc.WelmeRelToProtocol(notifyBuilder);

				// Progress is reported as 1 of 1 as soon as the command has been handed to the
				// connection.
				UpdateProgress(1, 1, "Completed", "Completed");
				retVal = true;
			}
			return retVal;
		}
		

		public override void Rollback () {
		}

		#endregion

		public override Privitix.Message.QueueExecuteMode QueueExecuteMode {
			get {
				// DoNotCare applies while RequiresAck is true; completion is reported through
				// PendingCommit when the ack arrives.
				return Privitix.Message.QueueExecuteMode.DoNotCare;
			}
		}

		#region Properties

		public override string Name {
			get {
				return "_SendNotification";
			}
		}
		public override string Namespace {
			get {
				return "WelmeRel";
			}
		}

		#endregion
	}
}
