/*
 * Runs a device command made of ordered template steps. Each step's template is expanded with the
 * command's parameters, turned into bytes, and sent over the first of the step's transports that
 * accepts it. Execute sends the opening step and stores progress as a custom state string.
 * PendingCommit is called for each device response or ack-timeout event: it parses that state
 * back, decides whether to advance, resend or cancel, and writes the next state. Ack timeouts are
 * scheduler tasks grouped by queue item ID, so all of them can be cancelled together; the
 * scheduled task's Execute hands an AckTimeoutBag back to the command queue. The step bag class
 * holds one step's settings and can be built with constructors or the fluent Init builder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GateCmd = WelmeRel.Online.Command.GateCmd;
using CmdQueue = WelmeRel.Online.Command.CmdQueue;
using Privitix.Text;
using Privitix.Collections;
using Privitix.Message;
using NLog;
using Privitix.Reflection;
using Privitix.Configuration;
using Privitix.Scheduling;
using Privitix.DAO;
using WelmeRel.Online.Command.Template.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Command.Outgoing;

namespace WelmeRel.Online.Command.Template {
	[Loadable(Installable = true,
		Description = "Execute outgoing commands from string templates")]
	public class TemplateCmdExe : ConfigCmd, IScheduledTask {
		/// <summary>
		/// Filled by Load and read by Name and Namespace, which return null until Load has run.
		/// </summary>
		private Nullable<LoadableType> m_loadableType = null;
		/// <summary>
		/// Cache behind m_TemplateSteps; null until the first access reads the steps from the
		/// database.
		/// </summary>
		private List<TemplateCmdStepBag> m_listSteps = null;
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Sends the first step of a freshly queued command and records the starting progress and
		/// custom state that PendingCommit will later parse.
		/// </summary>
		protected override void Execute() {
			// Indexing the first element means a command with no steps throws here.
			TemplateCmdStepBag stepBag = this.m_TemplateSteps[0];
			int iSendCounter = 1;
			int iStepID = 0;
			bool bEndSchedule = false;
			bool bWait = true;

			// An empty first template with further steps present makes the first step a
			// placeholder. The second step is sent directly, but only if its first transport is
			// "tcp"; otherwise nothing is sent and the counter stays at 1.
			if(string.IsNullOrEmpty(stepBag.Template) &&
			  this.m_TemplateSteps.Count > 1) {
				try {
					//The first step has no template and the next step is a tcp step.
					if(this.m_TemplateSteps[1].Transport[0] == "tcp") {
						// bThrow is true here, so a failed send throws into the catch below,
						// leaving stepBag as the first step and iSendCounter at 1.
						this.m_SendStep(this.m_TemplateSteps[1], ref iStepID, true);
						stepBag = this.m_TemplateSteps[1];
						// Two steps count as started: the empty placeholder and the sent tcp step.
						iSendCounter = 2;

						// With exactly two steps and no ack on the second, the command is done.
						// For example, with a Count of 2 the counter becomes 3, which equals the
						// progress total Count + 1, so the progress shows 3/3.
						if(!this.m_TemplateSteps[1].HasAck && this.m_TemplateSteps.Count == 2) {
							iSendCounter = 3;
							bEndSchedule = true;
						}
					}
				} catch(Exception) {
				}
			} else {
				// The send throws only when the step has no ack timeout. With a timeout, a failed
				// send returns false, and !bWait is stored as SentWhileOffline so that the next
				// response triggers a resend.
				bool bThrow = stepBag.AckTimeout <= 0;
				bWait = this.m_SendStep(stepBag, ref iStepID, bThrow);
			}

			// The custom state carries step ID, steps started, retry count (0), timeout-task
			// counter and the offline flag, in the order TemplateCmdCustomState.Parse reads them
			// back.
			if(this.RequiresAck)
				this.UpdateProgress(iSendCounter, this.m_TemplateSteps.Count + 1, bEndSchedule ? "Command finished!" : string.IsNullOrEmpty(stepBag.StepDescription) ? "Step " + iSendCounter : stepBag.StepDescription, bEndSchedule ? "Completed" : new TemplateCmdCustomState(stepBag.StepID, iSendCounter, 0, iStepID, !bWait).ToString());

			// A command that needs no ack, or has already finished, must not leave timeout tasks
			// behind in the scheduler.
			if(!this.RequiresAck | bEndSchedule)
				this.m_CancelScheduledTasks(this.CmdQueueItemID);
		}

		/// <summary>
		/// Returns true when the command is finished and should leave the queue. Any
		/// QueueFatalError thrown here ends the command as cancelled.
		/// </summary>
		public override bool PendingCommit(object oDeviceData, string strCustomState) {
			bool bResult = false;

			// All progress lives in this string, because each call may run on a different
			// instance.
			TemplateCmdCustomState cmdState = TemplateCmdCustomState.Parse(strCustomState);

			int iSendCounter = cmdState.StepsStarted;
			int iCurrentStepID = cmdState.CurrentStepID;
			int iStepRetry = cmdState.StepRetry;
			int iTimeoutID = cmdState.TimeoutID;

			bool bSentWhileOffline = cmdState.SentWhileOffline;

			// Throws GateCmdException if the stored step ID is no longer among the loaded steps.
			TemplateCmdStepBag currentStep = this.m_GetStepByID(iCurrentStepID);
			int iStepCount = this.m_TemplateSteps.Count;

			bool bSendNextStep = false;
			bool bResend = false;
			// A timeout whose step or action does not match the current step is stale. It sets
			// neither flag, so such a call changes nothing and returns false.
			AckTimeoutBag ackTimeout = oDeviceData as AckTimeoutBag;

			//Check ack timeout response
			if(ackTimeout != null &&
			   currentStep.AckTimeout > 0 &&
			   currentStep.AckTimeoutAction == ackTimeout.AckTimeoutAction &&
			   currentStep.StepID == ackTimeout.StepID) {
				//if action is cancel, throw exeption
				if(currentStep.AckTimeoutAction == AckTimeoutAction.CancelCmd)
					throw new QueueFatalError(string.Format("The item was cancelled (ack timeout in {0}. step))", iSendCounter));
				else if(currentStep.AckTimeoutAction == AckTimeoutAction.SkipStep) {
					// Skipping treats the timeout like an accepted ack, so the next step is sent
					// or, for the last step, the command finishes.
					bSendNextStep = true;
				} else if(currentStep.AckTimeoutAction == AckTimeoutAction.RetryStep) {
					//if retry step paramaters is greater then or equal to this count, throw error.
					if(!(iStepRetry < currentStep.AckTimeoutRetry))
						throw new QueueFatalError(string.Format("The item was cancelled (ack timeout in {0}. step after {1} retry)", iSendCounter, currentStep.AckTimeoutRetry));

					// For example, with AckTimeoutRetry set to 2, the timeouts at retry counts 0
					// and 1 resend the step, and the third timeout, at count 2, cancels the item.
					bResend = true;
				} else
					throw new InvalidOperationException(string.Format("Operation is not supported: {0}", currentStep.AckTimeoutAction.ToString()));
			}

			// A real device response is checked against the step's ack rules. When accepted, only
			// this step's timeout task is removed, located by the counter kept in the state.
			if(ackTimeout == null) {
				//Send Acknowledge or not depending on the "Ack" parameter of the current step.
				bSendNextStep = this.m_AcknowledgeAccepted(oDeviceData, currentStep);

				//If there is a ack timeout, remove it.
				if(bSendNextStep && currentStep.AckTimeout > 0)
					this.m_CancelScheduledTask(this.CmdQueueItemID, iTimeoutID);
			}

			//response from transport layer (tcp)
			if(ackTimeout == null && bSentWhileOffline)
				bResend = true;

			// A resend repeats the current step; otherwise the next step in list order is sent.
			if(bSendNextStep || bResend) {
				//If the current step is notlast, send next current step
				if(iSendCounter < iStepCount || bResend) {
					//Get the next step.
					TemplateCmdStepBag nextStepBag = bResend ? this.m_GetStepByID(iCurrentStepID) : this.m_GetNextStep(iCurrentStepID);

					//bThrow when there is no (registered) exception handler for timeout id
					bool bThrow = nextStepBag.AckTimeout <= 0;

					//Send command for the step
					bSentWhileOffline = !this.m_SendStep(nextStepBag, ref iTimeoutID, bThrow);

					// Only timeout-driven resends use up retries. A resend after an offline send
					// does not, and only advancing raises the step counter and resets the retry
					// count.
					if(bResend && ackTimeout != null)
						iStepRetry++;
					else if(!bResend)
						iSendCounter++;

					//Reset stepRetry for a new step.
					if(!bResend)
						iStepRetry = 0;

					//End schedule when there are no steps that requires ack.
					if(iStepCount == iSendCounter &&
					   string.IsNullOrEmpty(nextStepBag.AckRegex) &&
					   (nextStepBag.AckTransports == null || nextStepBag.AckTransports.Length == 0 || string.IsNullOrEmpty(nextStepBag.AckTransports[0]))) {
						// For example, with 3 steps, sending the third raises the counter to 3. If
						// that step expects no ack, progress is set to 4/4 and the item is removed
						// at once.
						this.UpdateProgress(iStepCount + 1, iStepCount + 1, "Command finished!", "Completed");
						bResult = true;
					} else {
						// The new state records the step just sent, so the next response or
						// timeout is judged against it.
						this.UpdateProgress(iSendCounter, iStepCount + 1, string.IsNullOrEmpty(nextStepBag.StepDescription) ? "Step " + iSendCounter : nextStepBag.StepDescription, new TemplateCmdCustomState(nextStepBag.StepID, iSendCounter, iStepRetry, iTimeoutID, bSentWhileOffline).ToString());
					}
				} else {
					// Reached when the last step's ack was accepted (counter equals step count),
					// so the command completes.
					this.UpdateProgress(iStepCount + 1, iStepCount + 1, "Command finished!", "Completed");
					bResult = true;
				}
			}

			//Remove scheduled step timeout tasks if all steps are answered.
			if(bResult)
				this.m_CancelScheduledTasks(this.CmdQueueItemID);

			//True = Remove command from queue.
			return bResult;
		}

		/// <summary>
		/// Converts the device data to a string and checks the acknowledge.
		/// </summary>
		private bool m_AcknowledgeAccepted(object oDeviceData, TemplateCmdStepBag stepBag) {
			// Device data is compared as its ToString() text; null stays null.
			return this.m_AcknowledgeAccepted(oDeviceData != null ? oDeviceData.ToString() : null, stepBag);
		}

		/// <summary>
		/// Checks the response against the ack transports and the ack regex of the step.
		/// </summary>
		private bool m_AcknowledgeAccepted(string strResponse, TemplateCmdStepBag stepBag) {
			// When ack transports are configured, the response only counts if the outgoing
			// connection uses one of them.
			bool bHasTransportAck = stepBag.AckTransports.IsNullOrWhiteSpace() == false;
			bool bMatchTransport = true;

			if(bHasTransportAck) {
				// A matching transport name makes FindIf's result non-null.
				bMatchTransport = stepBag.AckTransports.FindIf((string strTransport) => {
					return strTransport == this.OutgoingConnection.Transport;
				}) != null;
			}

			bool bHasRegex = !string.IsNullOrEmpty(stepBag.AckRegex);
			bool bMatchRegex = true;

			if(bHasRegex)
				bMatchRegex = System.Text.RegularExpressions.Regex.Match(strResponse, stepBag.AckRegex).Success;

			// Both checks must pass. A step with neither ack transports nor a regex accepts any
			// response.
			return bMatchTransport && bMatchRegex;
		}

		/// <summary>
		/// Returns whether some transport took the data. iTimeoutID is raised once for each timeout
		/// task scheduled, and the caller stores it in the state.
		/// </summary>
		private bool m_SendStep(TemplateCmdStepBag stepBag, ref int iTimeoutID, bool bThrow) {
			//Initiate template parsers.
			Privitix.Text.TemplateParser parserPlain = new Privitix.Text.TemplateParser();
			// Template variables are resolved from the command's parameters by key.
			parserPlain.ResolveVariable += delegate(TemplateParser templateParser, string strKey) {
				return GetParameter(strKey);
			};

			// The script parser evaluates expressions on top of the plain variable substitution.
			Privitix.Text.ScriptParser parserScript = new ScriptParser(new TemplateResolver(parserPlain));

			//if text then use utf8 encoder else convert each character to a byte.
			byte[] arrData = (Namespace == "Plain" || Namespace == "WelmeRel") ? Encoding.UTF8.GetBytes(parserScript.ParseExpression(stepBag.Template)) : this.m_ToBytes(parserScript.ParseExpression(stepBag.Template));

			//Send the command over a transport (tcp, udp, sms, duplex, etc.)
			bool bSendSuccessful = false;
			// Thrown only when bThrow is set and no transport succeeds. This default message
			// remains when the transport list is empty.
			Exception exc = new GateCmdException("Command could not be sent. No transport found.");

			//Loop throught all transports. For each transport, break if succesfull
			foreach(string strTransport in stepBag.Transport) {
				try {
					// Transports are tried in list order. For example, with ["tcp", "sms"], a tcp
					// failure moves on to sms.
					this.SendToDevice(arrData, strTransport, true);

					TemplateCmdExe.m_nlog.Info("Template Command sent: {0} over {1}", ASCIIEncoding.UTF8.GetString(arrData), strTransport);

					// The timeout task is scheduled only after a transport accepted the data.
					bSendSuccessful = true;
					//schedule ack timeout of the step
					this.m_ScheduleTimeoutHandlerTask(stepBag, ref iTimeoutID);
				} catch(GateCmdException exce) {
					// When a tcp handover fails on a step with an ack timeout, the timeout is
					// still scheduled, so its firing later drives a skip, retry or cancel instead
					// of an immediate error.
					if((strTransport == "tcp") && (!bThrow)) {
						//If AckTimeout is set schedule the task
						//and continue schedule even if it failed on tcp
						this.m_ScheduleTimeoutHandlerTask(stepBag, ref iTimeoutID);
					} else
						exc = exce;

					// Tries the next transport; exc keeps the last failure to throw.
					continue;
				} catch(Exception e) {
					TemplateCmdExe.m_nlog.InfoException(string.Format("Template command {0} could not be sent over {1}", stepBag.ToString(), strTransport), e);
					exc = e;
					continue;
				}
				// Stops after the first transport that accepted the data.
				break;
			}

			//Throw exception on failed transport handover if bThrow = true
			if(!bSendSuccessful && bThrow)
				throw exc;

			// False means nothing went out; callers store this as the sent-while-offline flag.
			return bSendSuccessful;
		}

		/// <summary>
		/// Converts each character of the string to one byte.
		/// </summary>
		/// <param name="str">string to convert</param>
		/// <returns>the converted bytes</returns>
		private byte[] m_ToBytes(string str) {
			// The cast keeps only the low 8 bits of each char: 'A' (65) becomes 65, while U+0141
			// (321) also becomes 65.
			List<Byte> arrLstAllBytes = new List<byte>();

			for(int i = 0; i < str.Length; i++) {
				int charVal = str[i];
				arrLstAllBytes.Add((byte)charVal);
			}

			return arrLstAllBytes.ToArray();
		}

		/// <summary>
		/// Steps are loaded once per instance by command ID and keep the order the reader returns,
		/// which m_GetNextStep relies on.
		/// </summary>
		private List<TemplateCmdStepBag> m_TemplateSteps {
			get {
				if(this.m_listSteps == null) {
					TemplateCmdReader reader = new TemplateCmdReader();
					this.m_listSteps = new List<TemplateCmdStepBag>(reader.GetSteps(this.ID));
				}
				return this.m_listSteps;
			}
		}

		/// <summary>
		/// The next step is the following list entry, not the next ID number. It throws when the
		/// current step is last or missing.
		/// </summary>
		private TemplateCmdStepBag m_GetNextStep(int iCurrentStepID) {
			int iCurrentIndex = this.m_TemplateSteps.FindIndex((step) => { return step.StepID == iCurrentStepID; });

			if(iCurrentIndex > -1 && iCurrentIndex + 1 < this.m_TemplateSteps.Count)
				return this.m_TemplateSteps[iCurrentIndex + 1];
			else
				throw new GateCmdException(string.Format("Failed to read next step. Current ID = {0}", iCurrentStepID));
		}

		/// <summary>
		/// Linear search by step ID; throws rather than returning null so callers can dereference
		/// directly.
		/// </summary>
		private TemplateCmdStepBag m_GetStepByID(int iStepID) {
			foreach(TemplateCmdStepBag step in this.m_TemplateSteps) {
				if(step.StepID == iStepID)
					return step;
			}

			throw new GateCmdException(string.Format("Failed to read step with ID = {0}", iStepID));
		}

		/// <summary>
		/// Notifies the replaced outgoing command, if the queue item wraps one, that it has
		/// completed.
		/// </summary>
		protected override void DoCompleted(CmdQueueItem cmdItem) {
			if(cmdItem == null)
				return;

			OutgoingCmd outCmd = cmdItem.GateCmdReplaced as OutgoingCmd;

			if(outCmd != null)
				outCmd.Completed();
		}

		#region properties

		/// <summary>
		/// Returns whether the command must wait for an answer, that is
		/// when there is more than one step or the single step has an
		/// ack or an ack timeout.
		/// </summary>
		public override bool RequiresAck {
			// The same rule decides in Execute whether progress is tracked or scheduled tasks are
			// cancelled immediately.
			get {
				bool bRequiresAck = false;

				if(this.m_TemplateSteps.Count > 1) {
					bRequiresAck = true;
				} else if(this.m_TemplateSteps.Count == 1 && (this.m_TemplateSteps[0].HasAck || this.m_TemplateSteps[0].AckTimeout > 0)) {
					bRequiresAck = true;
				}

				return bRequiresAck;
			}
		}

		/// <summary>
		/// Read from the loadable type info supplied to Load; null before Load.
		/// </summary>
		public override string Name {
			get {
				return this.m_loadableType.HasValue ? this.m_loadableType.Value.GetString("name") : null;
			}
		}

		/// <summary>
		/// m_SendStep chooses UTF-8 encoding for "Plain" or "WelmeRel" and the byte-per-char
		/// conversion for every other value, including null.
		/// </summary>
		public override string Namespace {
			get {
				return this.m_loadableType.HasValue ? this.m_loadableType.Value.GetString("namespace") : null;
			}
		}

		public override void Install(LoadableType typeInfo) {

		}

		/// <summary>
		/// Stored before the base Load so that Name and Namespace have their source once loading
		/// proceeds.
		/// </summary>
		public override void Load(LoadableType typeInfo) {
			this.m_loadableType = typeInfo;
			base.Load(typeInfo);
		}

		#region scheduling

		/// <summary>
		/// Schedule a task if the ack timeout value of the step
		/// is greater than 0.
		/// </summary>
		/// <returns>
		/// Returns a boolean value indicating wether a task is scheduled.
		/// </returns>
		private bool m_ScheduleTimeoutHandlerTask(TemplateCmdStepBag stepBag, ref int iTimeoutID) {
			// Schedules nothing when the step's AckTimeout is 0 or negative, and then leaves
			// iTimeoutID unchanged.
			bool bTaskScheduled = false;

			if(stepBag.AckTimeout > 0) {
				//Here is a task to be scheduled
				Dictionary<string, ITaskParameter> arrTaskParameters = new Dictionary<string, ITaskParameter>();
				// These parameters are read back by name in Execute(ITaskExecutionContext), so the
				// keys must match there.
				arrTaskParameters["DeviceID"] = new Privitix.Scheduling.Parameters.GenericParameter(this.ClientDeviceID);
				arrTaskParameters["CmdQueueItemID"] = new Privitix.Scheduling.Parameters.GenericParameter(this.CmdQueueItemID);
				// The action is stored as text and turned back into the enum by
				// m_GetTaskParameter.
				arrTaskParameters["AckTimeoutAction"] = new Privitix.Scheduling.Parameters.GenericParameter(stepBag.AckTimeoutAction.ToString());
				arrTaskParameters["StepID"] = new Privitix.Scheduling.Parameters.GenericParameter(stepBag.StepID);

				// AckTimeout is in seconds, so 30 becomes a 30000 ms interval.
				TimeSpan span = TimeSpan.FromSeconds(stepBag.AckTimeout);

				IScheduleTrigger trigger = new Privitix.Scheduling.Triggers.IntervalTrigger((int)span.TotalMilliseconds, DateTime.UtcNow, 0, false);
				// Pre-increment gives the first task suffix 1 when the counter starts at 0, for
				// example "TemplateCmd_42_1". The same value is later used to cancel that task.
				string strTaskID = this.m_GenerateTaskID(this.CmdQueueItemID, ++iTimeoutID);
				// The shared group lets m_CancelScheduledTasks remove every timeout task of this
				// queue item at once.
				string strGroupID = this.m_GenerateGroupID(this.CmdQueueItemID);

				ITaskDescription task = new TaskDescription(strTaskID, strGroupID, this.GetType(), arrTaskParameters);

				NmeaServiceApplication.GetNmeaServiceApplicationSingleton().GetSchedulerManager().GetDefaultScheduler().Schedule(task, trigger);

				bTaskScheduled = true;
			}

			return bTaskScheduled;
		}

		/// <summary>
		/// Scheduler entry point when an ack timeout expires. It turns the task parameters into an
		/// AckTimeoutBag and feeds it to the device's command queue as a pending-item event.
		/// </summary>
		public void Execute(ITaskExecutionContext context) {
			// Database access below needs a round trip on the queue pool, closed in the finally
			// block.
			DAOFactory.StartRoundTrip(DAOFactory.PoolID.Queue);

			try {
				int iClientDeviceID = this.m_GetTaskParameter<int>(context, "DeviceID");
				long iCmdQueueItemID = this.m_GetTaskParameter<long>(context, "CmdQueueItemID");
				AckTimeoutAction ackTimeoutAction = this.m_GetTaskParameter<AckTimeoutAction>(context, "AckTimeoutAction");
				int iStepID = this.m_GetTaskParameter<int>(context, "StepID");

				AckTimeoutBag ackTimeout = new AckTimeoutBag(iClientDeviceID, iCmdQueueItemID, iStepID, ackTimeoutAction);

				//Create a System User that starts a session
				GateUser user = new GateUser();
				// Scheduler threads have no user, so a session is opened for the system user
				// before touching the queue.
				user.LoadByUsername(global::Privitix.Directory.User.SYSTEM_USERNAME);
				Privitix.Directory.AuthenticationManager authMgr = new global::Privitix.Directory.AuthenticationManager();
				authMgr.CreateSession(user, null);

				CmdQueue cmdQueue = CmdQueue.GetQueue(ackTimeout.DeviceID);

				// The queue passes the bag on as device data, which PendingCommit recognises by
				// its type.
				cmdQueue.SendPendingItem(new ScheduledCmdSender(), ackTimeout.CmdQueueItemID, ackTimeout);
			} finally {
				// The session and round trip are closed even when reading parameters or sending
				// throws.
				global::Privitix.Directory.Session.EndSessionRoundTrip();
				DAOFactory.EndRoundTrip(this.GetType().ToString());
			}
		}

		/// <summary>
		/// Non-enum values are cast straight from the boxed object, so T must match the stored type
		/// exactly. For example, CmdQueueItemID is stored as long and must be read as long, not
		/// int.
		/// </summary>
		private T m_GetTaskParameter<T>(ITaskExecutionContext context, string strParameterName) {
			Privitix.Scheduling.Parameters.GenericParameter param = context.TaskDescription.GetParameter(strParameterName) as Privitix.Scheduling.Parameters.GenericParameter;

			if(param == null)
				throw new InvalidOperationException(string.Format("Parameter not found: {0}", strParameterName));

			if(typeof(T).IsEnum)
				return (T)Enum.Parse(typeof(T), (string)param.Value);
			else
				return (T)param.Value;
		}

		private string m_GenerateTaskID(long lngCmdQueueItemID, int iTimeoutID) {
			return this.m_GenerateGroupID(lngCmdQueueItemID) + "_" + iTimeoutID;
		}

		/// <summary>
		/// A zero queue item ID throws, so scheduling and cancelling need a real queue item;
		/// Rollback checks this first.
		/// </summary>
		private string m_GenerateGroupID(long lngCmdQueueItemID) {
			if(lngCmdQueueItemID == 0)
				throw new System.ArgumentException("CmdQueueItemID is 0");

			return "TemplateCmd_" + lngCmdQueueItemID;
		}

		/// <summary>
		/// Removes one step's timeout task; a task that already fired or was removed is ignored.
		/// </summary>
		private void m_CancelScheduledTask(long lngQueueItemID, int iTimeoutID) {
			IScheduler scheduler = NmeaServiceApplication.GetNmeaServiceApplicationSingleton().GetSchedulerManager().GetDefaultScheduler();
			ITaskDescription task = scheduler.GetTask(this.m_GenerateTaskID(lngQueueItemID, iTimeoutID));

			if(task != null)
				scheduler.RemoveTask(task);
		}

		private void m_CancelScheduledTasks(long lngQueueItemID) {
			IScheduler scheduler = NmeaServiceApplication.GetNmeaServiceApplicationSingleton().GetSchedulerManager().GetDefaultScheduler();

			foreach(ITaskDescription item in scheduler.GetTasks(this.m_GenerateGroupID(lngQueueItemID))) {
				scheduler.RemoveTask(item);
			}
		}

		public override void Rollback() {
			// Guards against the zero ID that would make m_GenerateGroupID throw.
			if(this.CmdQueueItemID > 0)
				this.m_CancelScheduledTasks(this.CmdQueueItemID);

			base.Rollback();
		}

		#endregion

		#endregion

		/// <summary>
		/// The first step's mode stands for the whole command; with no steps the base mode applies.
		/// </summary>
		public override QueueExecuteMode QueueExecuteMode {
			get { return m_TemplateSteps.Count > 0 ? this.m_TemplateSteps[0].QueueExecuteMode : base.QueueExecuteMode; }
		}
	}

	/// <summary>
	/// Holds one step's send and ack settings, immutable apart from the internal ID setters.
	/// </summary>
	[Serializable]
	public class TemplateCmdStepBag {
		private int m_iStepID;
		private int m_iCommandID;
		private string m_strProtocol;
		private string m_strCommandName;
		private string m_strTemplate;
		private string[] m_arrTransport;
		private string m_strCmdDescription;
		private string m_strStepDescription;
		/// <summary>
		/// The defaults give a step with no ack, so HasAck is false unless values are supplied.
		/// </summary>
		private string m_strAckRegex = string.Empty;
		private string[] m_arrAckTransports = new string[0];
		private int m_iAckTimeout;
		private AckTimeoutAction m_ackTimeoutAction;
		private int m_iAckTimeoutRetry;
		Privitix.Message.QueueExecuteMode m_queueExecMode;

		public static Init Create(string strProtocol) {
			return new Init(strProtocol);
		}

		/// <summary>
		/// Starts a fluent Init; the result converts implicitly to a step bag.
		/// </summary>
		public static Init Create(int iStepID, int iCommandID, string strProtocol) {
			return new Init(iStepID, iCommandID, strProtocol);
		}

		/// <summary>
		/// Constructor for comamnd steps that doesnt require ack.
		/// </summary>
		public TemplateCmdStepBag(string strProtocol,
		  string strCommandName,
		  string strTemplate,
		  string[] arrTransport,
		  string strCmdDescription,
		  string strStepDescription) : this(strProtocol, strCommandName, strTemplate, arrTransport, strCmdDescription, strStepDescription, string.Empty, new string[0]) {
		}

		/// <summary>
		/// Constructor for comamnd steps that requires ack, but doesnt require timeout handling.
		/// </summary>
		public TemplateCmdStepBag(string strProtocol,
		  string strCommandName,
		  string strTemplate,
		  string[] arrTransport,
		  string strCmdDescription,
		  string strStepDescription,
		  string strAckRegex,
		  string[] arrAckTransport) : this(strProtocol, strCommandName, strTemplate, arrTransport, strCmdDescription, strStepDescription, strAckRegex, arrAckTransport, 0, AckTimeoutAction.CancelCmd, 1) {

		}

		/// <summary>
		/// Constructor for comamnd steps that requires ack, and requires timeout handling
		/// </summary>
		public TemplateCmdStepBag(string strProtocol,
		  string strCommandName,
		  string strTemplate,
		  string[] arrTransport,
		  string strCmdDescription,
		  string strStepDescription,
		  string strAckRegex,
		  string[] arrAckTransport,
		  int iAckTimeout,
		  AckTimeoutAction ackTimeoutAction,
		  int iAckTimeoutRetry) : this(0, 0, strProtocol, strCommandName, strTemplate, arrTransport, strCmdDescription, strStepDescription, strAckRegex, arrAckTransport, iAckTimeout, ackTimeoutAction, iAckTimeoutRetry, Privitix.Message.QueueExecuteMode.DoNotCare) {
		}

		/// <summary>
		/// Constructor taking all values of a command step.
		/// </summary>
		internal TemplateCmdStepBag(int iStepID,
		  int iCommandID,
		  string strProtocol,
		  string strCommandName,
		  string strTemplate,
		  string[] arrTransport,
		  string strCmdDescription,
		  string strStepDescription,
		  string strAckRegex,
		  string[] arrAckTransport,
		  int iAckTimeout,
		  AckTimeoutAction ackTimeoutAction,
		  int iAckTimeoutRetry,
		  Privitix.Message.QueueExecuteMode queueExecuteMode) {
			// Trimming comes before the check, so surrounding spaces do not fail validation.
			strCommandName = strCommandName != null ? strCommandName.Trim() : strCommandName;
			// Throws for a null name, so the Trim on the stored name below cannot see null.
			m_CheckCommandName(strCommandName);

			this.m_iStepID = iStepID;
			this.m_iCommandID = iCommandID;
			this.m_strCommandName = strCommandName.Trim();
			this.m_strProtocol = strProtocol != null ? strProtocol.Trim() : strProtocol;
			this.m_arrTransport = arrTransport;
			this.m_strTemplate = strTemplate;
			this.m_strCmdDescription = strCmdDescription;
			this.m_strStepDescription = strStepDescription;
			this.m_strAckRegex = strAckRegex;
			this.m_arrAckTransports = arrAckTransport;
			this.m_iAckTimeout = iAckTimeout;
			this.m_ackTimeoutAction = ackTimeoutAction;
			this.m_iAckTimeoutRetry = iAckTimeoutRetry;
			this.m_queueExecMode = queueExecuteMode;
		}

		#region properties

		public int StepID {
			get { return this.m_iStepID; }
		}

		/// <summary>
		/// Used to set IDs on steps created before they have database IDs.
		/// </summary>
		internal void SetStepID(int iStepID) {
			m_iStepID = iStepID;
		}

		public int CommandID {
			get { return this.m_iCommandID; }
		}

		internal void SetCommandID(int iCommandID) {
			this.m_iCommandID = iCommandID;
		}

		public string Protocol {
			get { return this.m_strProtocol; }
		}

		public string CommandName {
			get { return this.m_strCommandName; }
		}

		public string Template {
			get { return this.m_strTemplate; }
		}

		public string[] Transport {
			get { return this.m_arrTransport; }
		}

		public string CmdDescription {
			get { return this.m_strCmdDescription; }
		}

		public string StepDescription {
			get { return this.m_strStepDescription; }
		}

		public string AckRegex {
			get {
				return this.m_strAckRegex;
			}
		}

		public string[] AckTransports {
			get {
				return this.m_arrAckTransports;
			}
		}

		public int AckTimeout {
			get { return this.m_iAckTimeout; }
		}

		public AckTimeoutAction AckTimeoutAction {
			get { return this.m_ackTimeoutAction; }
		}

		public int AckTimeoutRetry {
			get { return this.m_iAckTimeoutRetry; }
		}

		public Privitix.Message.QueueExecuteMode QueueExecuteMode {
			get { return m_queueExecMode; }
		}

		/// <summary>
		/// Because &amp;&amp; binds tighter than ||, this reads as a non-empty first ack transport
		/// or a non-empty ack regex.
		/// </summary>
		public bool HasAck {
			get {
				return (this.m_arrAckTransports != null &&
					this.m_arrAckTransports.Length > 0 &&
					!string.IsNullOrEmpty(this.m_arrAckTransports[0]) ||
					!string.IsNullOrEmpty(this.m_strAckRegex));
			}
		}

		#endregion

		private void m_CheckCommandName(string strCommandName) {
			// The pattern also admits '-' and apostrophes, and an empty name passes it.
			if(strCommandName == null || strCommandName.Trim().IndexOf('_') == 0) {
				throw new ArgumentException("Command name may not start with underscore for template commands");
			} else if(!System.Text.RegularExpressions.Regex.IsMatch(strCommandName, "^[-'a-zA-Z0-9]*$")) {
				throw new ArgumentException("Command name may only contain alpha numerical characters. a-z, A-Z, 0-9");
			}
		}

		public override string ToString() {
			return string.Format("{0}.{1} - {2}", Protocol, CommandName, this.Template);
		}

		#region Init

		/// <summary>
		/// Fluent builder. Values not set stay null or 0, and validation of the command name
		/// happens only when the implicit conversion calls the full constructor.
		/// </summary>
		public class Init {
			int iStepID;
			int iCommandID;
			string[] arrTransport;
			string strCommandName;
			string strCmdDescription;
			string strProtocol;
			string strStepDescription;
			string strAckRegex = string.Empty;
			string[] arrAckTransport = new string[0];
			string strTemplate;
			int iAckTimeout;
			AckTimeoutAction ackTimeoutAction;
			int iAckTimeoutRetry;
			Privitix.Message.QueueExecuteMode queueExecuteMode;

			internal Init(int iStepID,
		   int iCommandID,
		   string strProtocol) {
				if(string.IsNullOrEmpty(strProtocol))
					throw new ArgumentException("strProtocol is null or empty.", "strProtocol");

				this.strProtocol = strProtocol;
				this.iStepID = iStepID;
				this.iCommandID = iCommandID;
			}

			internal Init(string strProtocol) : this(0, 0, strProtocol) {
			}

			public Init CommandName(string strCommandName) {
				if(string.IsNullOrEmpty(strCommandName))
					throw new ArgumentException("commandName is null or empty.", "strCommandName");

				this.strCommandName = strCommandName;

				return this;
			}

			public Init Template(string strTemplate) {
				if(strTemplate == null)
					throw new ArgumentNullException("strTemplate", "strTemplate is null.");

				this.strTemplate = strTemplate;

				return this;
			}

			public Init Transport(string[] arrTransport) {
				if(arrTransport == null || arrTransport.Length == 0)
					throw new ArgumentException("arrTransport is null or empty.", "arrTransport");

				this.arrTransport = arrTransport;

				return this;
			}

			public Init CmdDescription(string strCmdDescription) {
				this.strCmdDescription = strCmdDescription;

				return this;
			}

			public Init StepDescription(string strStepDescription) {
				this.strStepDescription = strStepDescription;

				return this;
			}

			public Init AckRegex(string strAckRegex) {
				this.strAckRegex = strAckRegex;

				return this;
			}

			public Init AckTransport(string[] arrAckTransport) {
				this.arrAckTransport = arrAckTransport;

				return this;
			}

			public Init AckTimeout(int iAckTimeout, AckTimeoutAction ackTimeoutAction) {
				this.iAckTimeout = iAckTimeout;
				this.ackTimeoutAction = ackTimeoutAction;

				return this;
			}

			/// <summary>
			/// Delegates the timeout and action to the two-argument overload, then adds the retry
			/// limit.
			/// </summary>
			public Init AckTimeout(int iAckTimeout, AckTimeoutAction ackTimeoutAction, int iAckTimeoutRetry) {
				this.AckTimeout(iAckTimeout, ackTimeoutAction);
				this.iAckTimeoutRetry = iAckTimeoutRetry;

				return this;
			}

			public Init QueueExecuteMode(Privitix.Message.QueueExecuteMode mode) {
				queueExecuteMode = mode;
				return this;
			}

			/// <summary>
			/// Converting an Init without CommandName throws ArgumentException from the step bag
			/// constructor.
			/// </summary>
			public static implicit operator TemplateCmdStepBag(Init init) {
				return new TemplateCmdStepBag(init.iStepID,
						init.iCommandID,
						init.strProtocol,
						init.strCommandName,
						init.strTemplate,
						init.arrTransport,
						init.strCmdDescription,
						init.strStepDescription,
						init.strAckRegex,
						init.arrAckTransport,
						init.iAckTimeout,
						init.ackTimeoutAction,
						init.iAckTimeoutRetry,
						init.queueExecuteMode
						);
			}
		}

		#endregion
	}
}
