using System;
using System.Collections.Generic;
using NLog;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online.Command.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Net;

namespace WelmeRel.Online.Command
{
	/// <summary>
	/// Base of every command executor. One gate_command row describes the command (name, namespace,
	/// direction); an instance runs one FRCMD or FRRET: Begin when it arrives, ProcessData for each
	/// sentence that follows it, Commit when all are in (Rollback on error).
	/// </summary>
	[BaseType(Description = "Executes a command in the WelmeRel protocol")]
	public abstract class GateCmd : TypeInstance, IDisposable
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		private NmeaConnection m_nmeaConn = null;
		private CmdBase m_cmdBase = null;
		private List<Sentence> m_listSentences = new List<Sentence>();
		private int m_iProcessedCount = 0;
		private bool m_bIsError = false;
		private Exception m_exError = null;

		/// <summary>
		/// The gate_command row of the command.
		/// </summary>
		private GateCmdDAOSQL m_DAO
		{
			get { return (GateCmdDAOSQL)DaoBaseObject; }
		}

		protected GateCmd()
			: base()
		{
			SetDaoObject(GateDAOFactory.GetDAOFactory().GetGateCmdDAO());
		}

		#region Init

		/// <summary>
		/// Sets the connection the command came in on and the FRCMD/FRRET it runs. A null argument
		/// keeps the value already set.
		/// </summary>
		internal virtual void Init(NmeaConnection conn, CmdBase frcmd)
		{
			if (conn != null)
				m_nmeaConn = conn;

			if (frcmd != null)
				m_cmdBase = frcmd;
		}

		#endregion

		#region Abstract members

		/// <summary>
		/// The command name, e.g. "_Ping". It is the name of the gate_command row.
		/// </summary>
		public abstract string Name { get; }

		/// <summary>
		/// "WelmeRel" for incoming commands, "WelmeRelRet" for returns, the protocol ID for commands
		/// sent to devices.
		/// </summary>
		public abstract string Namespace { get; }

		/// <summary>
		/// True when the command is sent to a device, false when the server runs it.
		/// </summary>
		public abstract bool Outgoing { get; }

		/// <summary>
		/// How the queue sends the command (DoNotCare: by the queue's own rule). It is read for
		/// outgoing commands; incoming ones may state it too.
		/// </summary>
		public virtual Privitix.Message.QueueExecuteMode QueueExecuteMode
		{
			get { return Privitix.Message.QueueExecuteMode.DoNotCare; }
		}

		/// <summary>
		/// Whether the command may run on a connection that has not logged in; the protocol refuses
		/// it otherwise.
		/// </summary>
		public virtual bool PermitAnonymousAccess
		{
			get { return false; }
		}

		/// <summary>
		/// Called when the FRCMD (or FRRET) has arrived, before any following sentence.
		/// </summary>
		public abstract void Begin();

		/// <summary>
		/// Called for every sentence that follows the command.
		/// </summary>
		protected abstract void DoProcessSentence(Sentence sentence);

		/// <summary>
		/// Called when the command fails.
		/// </summary>
		public abstract void Rollback();

		#endregion

		#region Execution

		/// <summary>
		/// Hands one sentence that follows the command to DoProcessSentence; it is counted first,
		/// so MoreDataNeeded is already false while the last one is processed.
		/// </summary>
		public void ProcessData(Sentence sentence)
		{
			m_iProcessedCount++;
			DoProcessSentence(sentence);
		}

		/// <summary>
		/// True while fewer sentences were processed than the command announced
		/// (ParameterType.Nmea and its sentence count).
		/// </summary>
		public virtual bool MoreDataNeeded
		{
			get
			{
				return m_cmdBase != null &&
					m_cmdBase.ParameterType == ParameterType.Nmea &&
					m_iProcessedCount < m_cmdBase.SentenceCount;
			}
		}

		/// <summary>
		/// Answers the sender with an FRRET carrying the command name. Commands with their own answer
		/// do not call this.
		/// </summary>
		public virtual void Commit()
		{
			SendReply();
		}

		/// <summary>
		/// Sends an FRRET for this command, with the given inline parameters, to the connection the
		/// command came in on; without such a connection nothing is sent.
		/// </summary>
		protected void SendReply(params string[] arrParams)
		{
			if (m_nmeaConn != null && !m_nmeaConn.IsDisposed() && m_cmdBase != null)
			{
				GateUser gUser = m_nmeaConn.GateUser;
				FRRET ret = new FRRET(gUser != null ? gUser.Username : null, m_cmdBase.Command, arrParams);
				m_nmeaConn.WelmeRelToProtocol(ret);
			}
		}

		/// <summary>
		/// Routes a sentence on from the connection the command came in on, as if it had been
		/// received there.
		/// </summary>
		protected void RouteSentence(Sentence sentence)
		{
			if (m_nmeaConn == null)
				throw new GateCmdException(string.Format("{0} has no connection to route from", this));

			m_nmeaConn.RouteSentence(sentence);
		}

		/// <summary>
		/// Set once the command has failed and been rolled back.
		/// </summary>
		public bool IsError
		{
			get { return m_bIsError; }
			set { m_bIsError = value; }
		}

		/// <summary>
		/// The error the command failed with (set by the queue item).
		/// </summary>
		public Exception Error
		{
			get { return m_exError; }
			set
			{
				m_exError = value;
				if (value != null)
					m_bIsError = true;
			}
		}

		/// <summary>
		/// Called by the queue when the command has failed for good.
		/// </summary>
		public virtual void OnPermanentFailure(string strErrorDesc)
		{
			m_nlog.Error("{0} failed permanently: {1}", this, strErrorDesc);
		}

		/// <summary>
		/// Called by the queue when a try failed and the command was queued again. Writes a warning
		/// when failure notification is enabled for the command.
		/// </summary>
		public virtual void OnFailureNotificationRequired()
		{
			if (IsFailureNotificationEnabled)
				m_nlog.Warn("{0} failed and was queued again", this);
		}

		#endregion

		#region Sentences

		/// <summary>
		/// Appends a sentence to the command's stored arguments ($ROUTE, $FRCMD and the sentences
		/// after it), which the command queue saves with the queued item.
		/// </summary>
		public void AddSentence(Sentence sentence)
		{
			if (sentence != null)
				m_listSentences.Add(sentence);
		}

		/// <summary>
		/// The stored argument at iIndex, or null past the last one.
		/// </summary>
		public Sentence GetSentence(int iIndex)
		{
			return (iIndex >= 0 && iIndex < m_listSentences.Count) ? m_listSentences[iIndex] : null;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The connection the command came in on; null when the command was loaded from the queue.
		/// </summary>
		public NmeaConnection NmeaConnection
		{
			get { return m_nmeaConn; }
		}

		/// <summary>
		/// The FRCMD being run, null for a return.
		/// </summary>
		public FRCMD FRCMD
		{
			get { return m_cmdBase as FRCMD; }
		}

		/// <summary>
		/// A guaranteed command is queued again by the nightly maintenance when it failed.
		/// </summary>
		public virtual bool Guaranteed
		{
			get { return false; }
		}

		/// <summary>
		/// gate_command.description (set at install from the [Loadable] description, editable).
		/// </summary>
		public override string Description
		{
			get { return m_DAO.Description; }
		}

		/// <summary>
		/// gate_command.special: the command needs the special command privileges to be run.
		/// </summary>
		public bool Special
		{
			get { return m_DAO.Special; }
		}

		/// <summary>
		/// gate_command.failure_notification_enabled.
		/// </summary>
		public bool IsFailureNotificationEnabled
		{
			get { return m_DAO.IsFailureNotificationEnabled; }
		}

		/// <summary>
		/// Saves gate_command.failure_notification_enabled for the command.
		/// </summary>
		public void WriteFailureNotificationEnabled(bool bEnabled)
		{
			m_DAO.IsFailureNotificationEnabled = bEnabled;
			Update();
		}

		/// <summary>
		/// Saves gate_command.special for the command.
		/// </summary>
		public void WriteSpecial(bool bSpecial)
		{
			m_DAO.Special = bSpecial;
			Update();
		}

		/// <summary>
		/// Saves gate_command.description for the command.
		/// </summary>
		public void WriteDescription(string strDescription)
		{
			m_DAO.Description = strDescription;
			Update();
		}

		#endregion

		#region Authorization

		/// <summary>
		/// Throws AuthorizationException when the session user lacks one of the privileges in the
		/// session's application.
		/// </summary>
		protected void AssertApplicationPrivileges(params string[] arrPrivilegeNames)
		{
			Session.CurrentSession.AssertApplicationPrivileges(arrPrivilegeNames);
		}

		/// <summary>
		/// Throws AuthorizationException unless the session user may edit the user: _EditUsers on
		/// every role the user has in the session's application.
		/// </summary>
		protected void AssertEditUsers(int iUserID)
		{
			AssertEditUsers(iUserID, false);
		}

		/// <summary>
		/// As AssertEditUsers(int); with bAllowSelf a user may always edit himself.
		/// </summary>
		protected void AssertEditUsers(int iUserID, bool bAllowSelf)
		{
			Session session = Session.CurrentSession;
			if (bAllowSelf && session.UserID == iUserID)
				return;

			PrivilegeManager pm = new PrivilegeManager();
			foreach (RoleTag role in pm.GetRoles(session.ApplicationID, iUserID))
			{
				session.AssertApplicationPrivilege("_EditUsers", role.ID);
			}
		}

		#endregion

		#region ILoadable

		/// <summary>
		/// Writes the gate_command row of the command: name, namespace, direction, enabled.
		/// </summary>
		public override void Install(LoadableType typeInfo)
		{
			m_DAO.TypeID = typeInfo.ID;
			m_DAO.Name = Name;
			m_DAO.Namespace = Namespace;
			m_DAO.Description = typeInfo.TypeDescription;
			m_DAO.Outgoing = Outgoing;
			m_DAO.Enabled = true;
			base.Install(typeInfo);
			Update();
		}

		#endregion

		/// <summary>
		/// Lets go of the connection and the stored sentences.
		/// </summary>
		public virtual void Dispose()
		{
			m_nmeaConn = null;
			m_listSentences.Clear();
		}

		public override string ToString()
		{
			return string.Format("{0}.{1} ({2})", Namespace, Name, m_cmdBase != null ? m_cmdBase.Command : null);
		}
	}
}
