/*
 * Stores a report's settings through a ReportWriterDAO and moves them in and out of templates. A
 * writer built from a Report copies that report's fields into the DAO. Update stores them, then
 * either signals an Update event or, during an import, runs a pending callback that schedules the
 * report. The static scheduling methods add, look up or cancel a task named "Report_" plus the
 * report ID, keep a ScheduledReportStatusWriter record in step, and send a scheduler command to
 * the server once any open thread transaction is done. Export writes a Report XML element and
 * import reads it back, mapping object IDs through template guids.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Xml.Serialization;
using NLog;
using Privitix.DAO;
using Privitix.Templating;
using Privitix.ObjectEvent;
using Privitix.Scheduling;
using Privitix.Configuration;
using WelmeRel.Client;
using WelmeRel.Reporting.v3.Job;
using WelmeRel.Reporting.v3.Rendering;
using WelmeRel.Reporting.v3.ScheduledReportProgress;
using WelmeRel.Reporting.v3.DAO;
using WelmeRel.Online.Configuration;
using WelmeRel.Online.Reporting;
using Privitix.Directory;
using Privitix.Collections;
using Privitix.Archiving;

namespace WelmeRel.Reporting.v3
{
	public class ReportWriter : EventPublishingBOItem, ITemplate
	{
		/// <summary>
		/// Shared by m_ResetScheduler and FindType, which log failures here instead of rethrowing
		/// them.
		/// </summary>
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		private static readonly IDictionary<string, Type> m_nameToType = new Dictionary<string, Type>();
		/// <summary>
		/// Set only by the Report constructor, so Update can write the stored ID back into the
		/// caller's Report after saving.
		/// </summary>
		private Report report;
		
		public static readonly string DefaultReportFileName = "[ReportName]_[Date].[FileExtension]";

		/// <summary>
		/// Per-instance cache for FindType, created on first use and keyed by type name alone. A
		/// null result from Assembly.GetType is cached as well, so that name is not looked up
		/// again.
		/// </summary>
		private Dictionary<string, Type> m_TypeCache;

		/// <summary>
		/// Remove sets a fresh guid and sends it with the Removing signal. The next Update sends
		/// the same guid and resets it, so both signals of one removal carry one value; ordinary
		/// saves send Guid.Empty.
		/// </summary>
		private Guid m_guid = Guid.Empty;

		private delegate void ImportCompletedHandler();

		/// <summary>
		/// Set by ImportObjectDataXML only when the template holds a trigger. Update calls it while
		/// Importing, after base.Update has given the report its ID; the delegate clears itself
		/// first, so it runs once.
		/// </summary>
		private ReportWriter.ImportCompletedHandler OnImportCompleted = null;

		public ReportWriter()
		{
			// Every property reads and writes through the DAO, so it must be attached before any
			// property is touched.
			SetDaoObject(new ReportWriterDAO());
		}

		public ReportWriter(Report report) : this()
		{
			if (report == null) throw new ArgumentNullException("report", "report is null.");

			this.report = report;
			this.Name = report.Name;
			this.Description = report.Description;
			this.ReportDefinitionID = report.ReportDefinitionID;
			this.ApplicationID = report.ApplicationID;
			// Both setters throw ArgumentNullException, so the report must return non-null
			// parameters and recipients.
			this.Parameters = report.GetParameters();
			this.Recipients = report.GetRecipients();
			// Report.Options.Renderer must be set, because only its ID is kept.
			this.RendererID = report.Options.Renderer.ID;
			this.ShowParameters = report.Options.ShowParameters;
			this.DeliveryTransport = report.DeliveryTransport;
		}

		#region public properties
		public string Name
		{
			get { return this.DAO.Name; }
			set 
			{
				if (value == null) throw new ArgumentNullException("value", "value is null.");
				this.DAO.Name = value;
			}
		}

		public string Description
		{
			get { return this.DAO.Description; }
			set	{ this.DAO.Description = value;	}
		}

		public int ReportDefinitionID
		{
			get { return this.DAO.ReportDefinitionID; }
			set { this.DAO.ReportDefinitionID = value; }
		}

		public int ApplicationID
		{
			get { return this.DAO.ApplicationID; }
			set	{ this.DAO.ApplicationID = value; }
		}

		public int RendererID
		{
			get { return this.DAO.RendererID; }
			set { this.DAO.RendererID = value; }
		}

		public bool ShowParameters
		{
			get { return this.DAO.ShowParameters; }
			set { this.DAO.ShowParameters = value; }
		}

		public string FileName
		{
			get { return this.DAO.FileName; }
			set { this.DAO.FileName = value; }
		}

		public ParameterValues Parameters
		{
			get { return this.DAO.Parameters; }
			set 
			{
				if (value == null) throw new ArgumentNullException("value", "value is null.");
				this.DAO.Parameters = value; 
			}
		}

		public ReportDeliveryTransport DeliveryTransport
		{
			get { return this.DAO.DeliveryTransport; }
			set { this.DAO.DeliveryTransport = value; }
		}

		public IEnumerable<int> Recipients
		{
			get { return this.DAO.Recipients; }
			set 
			{
				if (value == null) throw new ArgumentNullException("value", "value is null.");
				this.DAO.Recipients = value; 
			}
		}

		public bool IgnoreSendingBlank
		{
			get { return this.DAO.IgnoreSendingBlank; }
			set { this.DAO.IgnoreSendingBlank = value; }
		}
		#endregion

		/// <summary>
		/// Updates this object to the database.
		/// </summary>
		public override void Update()
		{
			// IsNew has to be read before base.Update stores the object; the flag is sent with the
			// Update signal so listeners can tell an insert from a change.
			bool bIsNew = IsNew;

			base.Update();

			if (report != null)
			{
				// base.Update has assigned the ID by now, so a new report gets its database ID
				// here.
				report.ID = DAO.ID;
			}

			// During a template import no Update event is signalled; the pending schedule callback
			// runs instead, if one was set.
			if (!Importing)
			{
				ObjectEventManager objectEventManager = new ObjectEventManager();
				objectEventManager.Signal(this, "Update", new object[2]{m_guid, bIsNew});

				// Reset so that later saves signal Guid.Empty and not the guid of an earlier
				// removal.
				m_guid = Guid.Empty;
			}
			else
			{
				if (OnImportCompleted != null)
				{
					OnImportCompleted();
				}
			}
		}

		/// <summary>
		/// Removes the object. You need to Update to make it effective.
		/// </summary>
		public override void Remove()
		{
			this.m_guid = Guid.NewGuid();
			ObjectEventManager objectEventManager = new ObjectEventManager();
			objectEventManager.Signal(this, "Removing", this.m_guid);

			// Job log rows of the report are deleted at once, while the report itself is only
			// marked; its removal takes effect on the next Update.
			new JobLog().DeleteByReport(this.ID);

			base.Remove();
		}

		/// <summary> 
		/// Returns the DAO as ReportWriterDAO
		/// </summary>
		private ReportWriterDAO DAO
		{
			get 
			{ 
				return (ReportWriterDAO)DaoBaseObject;
			}
		}

		/// <summary>
		/// The owning application is the parent object, and the DAO supplies that parent's type
		/// name.
		/// </summary>
		protected override int ParentObjectID
		{
			get { return ApplicationID; }
		}

		protected override string ParentObjectType
		{
			get { return DAO.GetApplicationType(); }
		}

		#region Scheduling

		#region public static methods
		/// <summary>
		/// Reads the task and the trigger stored under one name, e.g. "Report_42" for report 42;
		/// callers treat a null trigger or task as "not scheduled". The scheduler is disposed when
		/// the using block ends.
		/// </summary>
		public static KeyValuePair<ITaskDescription, IScheduleTrigger> GetScheduleInfo(int iReportID)
		{
			KeyValuePair<ITaskDescription, IScheduleTrigger> kvp = new KeyValuePair<ITaskDescription,IScheduleTrigger>();
			SchedulerManager schedulerManager = new SchedulerManager();
			using (IScheduler scheduler = schedulerManager.GetDefaultScheduler())
			{
				kvp = new KeyValuePair<ITaskDescription,IScheduleTrigger>(
				    scheduler.GetTask("Report_" + iReportID), 
				    scheduler.GetTrigger("Report_" + iReportID));
			}

			return kvp;
		}

		/// <summary>
		/// Schedules a report with a given trigger. This method also specifies the renderer ID.
		/// </summary>
		/// <param name="iReportID">The report ID used to send the scheduled report.</param>
		/// <param name="iRendererID">The renderer ID used to render the scheduled report..</param>
		/// <param name="trigger">The trigger.</param>
		/// <param name="deliveryMethod">The delivery method used to send the scheduled report.</param>
		public static void Schedule(int iReportID, int iRendererID, IScheduleTrigger trigger, ReportDeliveryTransport deliveryMethod)
		{
			// These are the values SendReportScheduledTask receives; the delivery method is stored
			// as its int value.
			Dictionary<string, ITaskParameter> paramList = new Dictionary<string, ITaskParameter>();
			paramList.Add("DeliveryMethod", new Privitix.Scheduling.Parameters.GenericParameter((int)deliveryMethod));
			paramList.Add("ReportID", new Privitix.Scheduling.Parameters.GenericParameter(iReportID));
			paramList.Add("RendererID", new Privitix.Scheduling.Parameters.GenericParameter(iRendererID));

			SchedulerManager schedulerManager = new SchedulerManager();

			using (IScheduler scheduler = schedulerManager.GetDefaultScheduler())
			{
				scheduler.Schedule(new TaskDescription("Report_" + iReportID, "Reports", typeof(SendReportScheduledTask), paramList), trigger);
			}

			// The report must already be stored. If it has a Period parameter, that parameter
			// gives the status record's period; otherwise both ends are the current UTC time.
			Report a_report = new ReportReader().GetById(iReportID);
			DateTime periodStart = DateTime.UtcNow;
			DateTime periodEnd = DateTime.UtcNow;
			if (a_report.GetParameters().ContainsParameter("Period"))
			{
				// The Period parameter must be a PeroidicalParameter; any other type makes p null.
				PeroidicalParameter p = a_report.GetParameter("Period") as PeroidicalParameter;
				periodStart = p.PeriodStart;
				periodEnd = p.PeriodEnd;
			}

			ScheduledReportStatusWriter a_srWr = new ScheduledReportStatusWriter();
			// The existing status record of this report is loaded when there is one, so
			// rescheduling updates that record instead of adding another.
			a_srWr.LoadAScheduledReportByReportID(iReportID);
			a_srWr.ReportState = ScheduledReportState.Scheduled;
			a_srWr.ReportID = iReportID;
			a_srWr.ScheduledAt = DateTime.UtcNow;
			a_srWr.ScheduledFor = trigger.TriggerTime;
			a_srWr.PeriodStart = periodStart;
			a_srWr.PeriodEnd = periodEnd;
			// A report with transport None is recorded as Email, the same default that import uses
			// for a missing transport.
			a_srWr.Transport = a_report.DeliveryTransport == ReportDeliveryTransport.None ? ReportDeliveryTransport.Email : a_report.DeliveryTransport;
			a_srWr.Update();

			// Inside a thread transaction, the scheduler command is sent only when the transaction
			// is done. Without one it is sent now.
			Transaction a_ThreadTran = Transaction.GetThreadTransaction();
			if (a_ThreadTran != null)
			{
				a_ThreadTran.TransactionDone += new Transaction.TransactionDoneHandler(m_ResetScheduler);
			}
			else
			{
				m_ResetScheduler(null, true);
			}
		}

		/// <summary>
		/// Cancels scheduling calling Schedule.
		/// </summary>
		/// <param name="iReportID">The report id.</param>
		public static void CancelScheduling(int iReportID)
		{
			SchedulerManager schedulerManager = new SchedulerManager();
			using (IScheduler scheduler = schedulerManager.GetDefaultScheduler())
			{
				// The task is removed and the scheduler command sent only when a task exists. The
				// status record below is removed in either case.
				ITaskDescription description = scheduler.GetTask("Report_" + iReportID);
				if (description != null)
				{
					scheduler.RemoveTask(description);

					Transaction transaction = Transaction.GetThreadTransaction();
					if (transaction != null)
					{
						transaction.TransactionDone += new Transaction.TransactionDoneHandler(m_ResetScheduler);
					}
					else
					{
						m_ResetScheduler(null, true);
	
					}
				}
			}

			ScheduledReportStatusWriter srWr = new ScheduledReportStatusWriter();
			srWr.LoadAScheduledReportByReportID(iReportID);
			// Remove only marks the record; the Update after it deletes it.
			if (!srWr.IsNew)
			{
				srWr.Remove();
				srWr.Update();
			}
		
		}

		/// <summary>
		/// Logs in to the service as the system user and sends a command for the default scheduler.
		/// Any exception is logged and swallowed, so neither scheduling nor a transaction's
		/// completion fails because of it. The success flag is not read.
		/// </summary>
		private static void m_ResetScheduler(Transaction transaction, bool bSuccess)
		{
			try
			{
				WelmeRelClientCmd welmerelClient = new WelmeRelClientCmd(ServerCapabilities.ServiceAddress(), ServerCapabilities.NmeaPort());
				welmerelClient.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
				welmerelClient.CmdToServer(new Privitix.Scheduling.Command.SchedulerCmdBuilder(SchedulerManager.DEFAULT_SCHEDULER_NAME));
				welmerelClient.Disconnect();
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
			}
			finally
			{
				if (transaction != null)
				{
					// Delegates of the same static method compare equal, so this detaches the
					// handler added by Schedule or CancelScheduling and a transaction does not
					// call it twice.
					transaction.TransactionDone -= new Transaction.TransactionDoneHandler(m_ResetScheduler);
				}
			}
		}

		#endregion
		#endregion

		/// <summary>
		/// Each element must be a KeyValuePair&lt;string, string&gt;; the foreach cast throws
		/// InvalidCastException for anything else.
		/// </summary>
		private static void m_writeProperties(TemplateXmlWriter writer, IEnumerable properties)
		{
			foreach (KeyValuePair<string, string> kvp in properties)
			{
				writer.WriteValue(kvp.Key, kvp.Value);
			}
		}

		#region ITemplate Members

		public void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
		{
			// A renderer with RendererID must exist. Its full type name is exported instead of its
			// ID, and import matches renderers by that name.
			IReportRenderer _renderer = Enumerable.FindIf(new ReportRendererReader().GetAll(), delegate(ReportRenderer r) { return r.ID == RendererID; });

			object[] properties = new object[]
			{
				new KeyValuePair<string, string>("Name", DAO.Name),
				new KeyValuePair<string, string>("Description", DAO.Description),
				new KeyValuePair<string, string>("ShowParameters", DAO.ShowParameters.ToString()),
				new KeyValuePair<string, string>("RendererType", _renderer.GetType().FullName),
				new KeyValuePair<string, string>("RendererAssembly", _renderer.GetType().Assembly.GetName().Name),
				new KeyValuePair<string, string>("DeliveryTransport", DAO.DeliveryTransport.ToString()),
				new KeyValuePair<string, string>("FileName", DAO.FileName),
				new KeyValuePair<string, string>("IgnoreSendingBlank", DAO.IgnoreSendingBlank.ToString()),
			};

			writer.WriteStartElement("Report");

			m_writeProperties(writer, properties);

			// The trigger is exported only when the report is scheduled. It is serialized with its
			// runtime type, and that type's name and assembly are written as attributes so import
			// can load the type with FindType.
			KeyValuePair<ITaskDescription, IScheduleTrigger> scheduleInfo = GetScheduleInfo(ID);
			if (scheduleInfo.Value != null)
			{
				writer.WriteStartElement("Trigger");
				writer.WriteAttributeString("Type", scheduleInfo.Value.GetType().FullName);
				writer.WriteAttributeString("Assembly", scheduleInfo.Value.GetType().Assembly.GetName().Name);
				new XmlSerializer(scheduleInfo.Value.GetType()).Serialize(writer.Writer, scheduleInfo.Value);
				writer.WriteEndElement();

				Privitix.Scheduling.Parameters.GenericParameter schedulerRendererID = scheduleInfo.Key.GetParameter("RendererID") as Privitix.Scheduling.Parameters.GenericParameter;
				if (schedulerRendererID != null)
				{
					writer.WriteValue("SchedulerRendererType", schedulerRendererID.Value.GetType().FullName);
					writer.WriteValue("SchedulerRendererAssembly", schedulerRendererID.Value.GetType().Assembly.GetName().Name);
				}
			}

			// The definition is written as the guid the export context assigns to it, and import
			// turns that guid back into an ID with context.GetRef.
			Guid reportDefGuid = context.GetGuid(ReportDefinitionID, "WelmeRel.Reporting.v3.ReportDefinitionWriter");
			ReportDefinition reportDef = new ReportDefinitionReader().GetByGuid(reportDefGuid);
			writer.WriteValue("ReportDefinition", reportDefGuid);

			TemplateManager templateManager = new TemplateManager();

			writer.WriteStartElement("Parameters");
			// Each parameter is written with its name, runtime type, assembly and visibility,
			// followed by its XML-serialized value. Parameters whose values are object IDs also
			// get guids, so import can map them to local objects.
			Parameters.ForEach(delegate(string name, ReportParameter parameter)
			                   	{
							writer.WriteStartElement("Parameter");
							writer.WriteValue("Name", name);
							writer.WriteValue("Type", parameter.GetType().FullName);
							writer.WriteValue("Assembly", parameter.GetType().Assembly.GetName().Name);
							writer.WriteValue("Visible", parameter.Visible);

							// Only parameters the definition's query marks as
							// QueryReportSqlParameter get guids. Their query is found by comparing
							// names with every stored query.
							QueryReportSqlParameter q = reportDef.Query.GetParameter(name) as QueryReportSqlParameter;
							
							if (q != null)
							{

								Query qu = null;
								foreach (Query qu1 in (new QueryReader().GetAll()))
								{
									if (qu1.Name == q.Query)
									{
										qu = qu1;
										break;
									}
								}

								if (qu != null)
								{
									QuerySqlParser.SelectList.SelectField foundField;

									// FindFieldSource follows the value field to the query that
									// really supplies it. The value counts as an object ID only
									// when that source's BOField alias equals the found field's
									// alias.
									Query realSource = qu.FindFieldSource(q.ValueField, out foundField);

									if (foundField != null && realSource.BOField != null && realSource.BOField.FieldAlias == foundField.FieldAlias)
									{
										
										GenericReportParameter gparam = parameter as GenericReportParameter;

										if(gparam != null)
										{
											// Only a positive int value is looked up. For example,
											// Value 17 loads row 17 of BOField's base table
											// through its ID column.
											if ((gparam.Value != null) && ((int)(gparam.Value) > 0))
											{
												try
												{
													BOItem bo = BOItem.CreateBoItem(realSource.BOField.BaseTableName, realSource.BOField.IDColumnName, (int)gparam.Value);

													// Template objects are identified by their template
													// guid, other objects by their archive guid. A
													// NotFoundException leaves the parameter without a
													// guid, and import then keeps the raw value.
													if (bo is ITemplate)
													{
														TemplateBag bag = templateManager.GetTemplateByObject(bo.ID, bo.BOType);

														gparam.Guid = bag.TemplateGuid;
													}
													else
													{
														ArchiveObject archiveObject = new ArchiveObjectManager().GetByObjectIDAndType(bo.ID, bo.BOType, true);
														gparam.Guid = archiveObject.Guid;
													}
												}
												catch (NotFoundException)
												{
												}
											}
										}
										else
										{
											ArrayReportParameter aparameter = parameter as ArrayReportParameter;
											
							                    if (aparameter != null && aparameter.Value != null && aparameter.Value.Length > 0)
							                    {
							                        // Each positive int element that loads adds an (old
							                        // ID, guid) pair, so import can find that element
							                        // again. For example, Value {5, 9} gives Guids [(5,
							                        // g5), (9, g9)]. The Guids list is created only when
							                        // the first pair is added.
							                        foreach (object oValue in aparameter.Value)
							                        {
							                            int? i = oValue as int?;
							                            if (i.HasValue && i.Value > 0)
							                            {
							                                try
							                                {
							                                    BOItem bo = BOItem.CreateBoItem(realSource.BOField.BaseTableName, realSource.BOField.IDColumnName, i.Value);
							
							                                    if (bo is ITemplate)
							                                    {
							                                        TemplateBag bag = templateManager.GetTemplateByObject(bo.ID, bo.BOType);

							                                        if (aparameter.Guids == null)
							                                            aparameter.Guids = new List<Pair<int, Guid>>();

                                                                    aparameter.Guids.Add(new Pair<int,Guid>(bo.ID, bag.TemplateGuid));
							                                    }
							                                    else
							                                    {
							                                        ArchiveObject archiveObject = new ArchiveObjectManager().GetByObjectIDAndType(bo.ID, bo.BOType, true);

							                                        if (aparameter.Guids == null)
							                                            aparameter.Guids = new List<Pair<int,Guid>>();

                                                                    aparameter.Guids.Add(new Pair<int, Guid>(bo.ID, archiveObject.Guid));
							                                    }
							                                }
							                                catch (NotFoundException)
							                                {
							                                }
							                            }
							                        }
							                    }
							            }
						            }
								}
				            }

			            	// The serializer is rooted at ReportParameter and told about the
			            	// concrete type, so the element is named ReportParameter; import looks
			            	// for exactly that local name.
			            	XmlSerializer xmlSerializer = new XmlSerializer(typeof(ReportParameter), new Type[] { parameter.GetType() });
			            	xmlSerializer.Serialize(writer.Writer, parameter);
			            	writer.WriteEndElement();
			            });
            writer.WriteEndElement();

			writer.WriteStartElement("Recipients");
			foreach (int userID in Recipients)
			{
				// Each recipient is written as the guid the export context assigns to it under the
				// UserTagWriter type name.
				writer.WriteValue("Recipient", context.GetGuid(userID, typeof (UserTagWriter).FullName));
			}
            writer.WriteEndElement();

			writer.WriteEndElement();
		}

		public Report ToReport()
		{
			// Reads the report stored under this ID, so unsaved changes to this writer are not
			// included.
			return new ReportReader().GetById(ID);
		}

		/// <summary>
		/// Reads what ExportObjectDataXML writes. The report joins the application being imported
		/// into; the definition, recipients and object parameters are mapped through their guids,
		/// and a schedule in the template is set up once the report is stored.
		/// </summary>
		public void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
		{
			// Name and ReportDefinition have no default, so both must be present; the other values
			// fall back to the defaults given here.
			TemplateXmlNode xmlNode = node.SelectSingleNode("ggs:Report");

			Name = xmlNode.ReadValue<string>("Name");
			Description = xmlNode.ReadValue<string>("Description", null);
			ShowParameters = Convert.ToBoolean(xmlNode.ReadValue<string>("ShowParameters", "False"));
			FileName = xmlNode.ReadValue<string>("FileName", null);
			IgnoreSendingBlank = Convert.ToBoolean(xmlNode.ReadValue<string>("IgnoreSendingBlank", "False"));
			string strTransport = xmlNode.ReadValue<string>("DeliveryTransport", null);
			// A missing or empty transport becomes Email; a name that is not a
			// ReportDeliveryTransport member makes Enum.Parse throw.
			DeliveryTransport = string.IsNullOrEmpty(strTransport) ? ReportDeliveryTransport.Email : (ReportDeliveryTransport)Enum.Parse(typeof(ReportDeliveryTransport), strTransport);
			// The report joins the object the template is imported under, not the application it
			// was exported from.
			ApplicationID = context.ParentObjectID;

			string strRendererType = xmlNode.ReadValue<string>("RendererType", null);
			// Renderers are matched by full type name; when none matches, RendererID keeps its
			// previous value.
			foreach (ReportRenderer renderer in new ReportRendererReader().GetAll())
			{
				if (renderer.GetType().FullName == strRendererType)
				{
					RendererID = renderer.ID;
					break;
				}
			}

			// The guid must be well formed or the Guid constructor throws. When the context cannot
			// resolve it, ReportDefinitionID is left unchanged.
			BOItem definition = context.GetRef(new Guid(xmlNode.ReadValue<string>("ReportDefinition")));
			if (definition != null)
				ReportDefinitionID = definition.ID;

			ParameterValues parameters = new ParameterValues();
			TemplateXmlNode parametersNode = xmlNode.SelectSingleNode("ggs:Parameters");
			// A missing Parameters element yields a null Node, and the report then gets an empty
			// parameter set.
			if (parametersNode.Node != null)
			{
				foreach (TemplateXmlNode parameterNode in parametersNode.SelectNodes("ggs:Parameter"))
				{
					string strName = parameterNode.ReadValue<string>("Name");
					Type type = FindType(parameterNode.ReadValue<string>("Assembly"), parameterNode.ReadValue<string>("Type"));
					System.Xml.XmlNode valueNode = null;
					// When there are several ReportParameter child elements, the last one is used.
					foreach (System.Xml.XmlNode child in parameterNode.Node.ChildNodes)
					{
						if (child is System.Xml.XmlElement && child.LocalName == "ReportParameter")
							valueNode = child;
					}
					// A parameter whose type cannot be loaded, or which has no serialized value,
					// is skipped without an error.
					if (type == null || valueNode == null)
						continue;

					ReportParameter parameter;
					using (System.Xml.XmlReader reader = new System.Xml.XmlNodeReader(valueNode))
					{
						parameter = (ReportParameter)new XmlSerializer(typeof(ReportParameter), new Type[] { type }).Deserialize(reader);
					}
					// Visible defaults to True when the element is missing.
					parameter.Visible = Convert.ToBoolean(parameterNode.ReadValue<string>("Visible", "True"));
					// Guids are mapped to local IDs before the parameter is added, so the stored
					// values refer to objects of this installation.
					m_ResolveParameterGuids(parameter, context);
					parameters.AddParameter(strName, parameter);
				}
			}
			// The imported set replaces the whole parameter collection, even when it is empty.
			Parameters = parameters;

			List<int> lstRecipients = new List<int>();
			TemplateXmlNode recipientsNode = xmlNode.SelectSingleNode("ggs:Recipients");
			if (recipientsNode.Node != null)
			{
				foreach (TemplateXmlNode recipientNode in recipientsNode.SelectNodes("ggs:Recipient"))
				{
					// A recipient whose guid the context cannot resolve is dropped.
					BOItem tag = context.GetRef(new Guid(recipientNode.ReadValue<string>()));
					if (tag != null)
						lstRecipients.Add(tag.ID);
				}
			}
			Recipients = lstRecipients;

			TemplateXmlNode triggerNode = xmlNode.SelectSingleNode("ggs:Trigger");
			if (triggerNode.Node != null)
			{
				System.Xml.XmlElement triggerElement = (System.Xml.XmlElement)triggerNode.Node;
				Type triggerType = FindType(triggerElement.GetAttribute("Assembly"), triggerElement.GetAttribute("Type"));
				System.Xml.XmlNode valueNode = null;
				foreach (System.Xml.XmlNode child in triggerElement.ChildNodes)
				{
					// The serialized trigger is taken to be the last child element of the Trigger
					// element.
					if (child is System.Xml.XmlElement)
						valueNode = child;
				}
				if (triggerType != null && valueNode != null)
				{
					IScheduleTrigger trigger;
					using (System.Xml.XmlReader reader = new System.Xml.XmlNodeReader(valueNode))
					{
						trigger = (IScheduleTrigger)new XmlSerializer(triggerType).Deserialize(reader);
					}
					// Scheduling needs the report's ID, which exists only after Update stores the
					// report, so it is deferred to the callback that Update runs while Importing.
					// The trigger is captured by the closure.
					OnImportCompleted = delegate()
					{
						OnImportCompleted = null;
						Schedule(ID, RendererID, trigger, DeliveryTransport);
					};
				}
			}
		}

		/// <summary>
		/// Object IDs of the source installation are replaced by the local objects of their guids.
		/// </summary>
		private static void m_ResolveParameterGuids(ReportParameter parameter, TemplateImportContext context)
		{
			// A generic parameter with a guid gets the local object's ID when the guid resolves;
			// otherwise it keeps its old value. Either way, the array handling below is skipped.
			GenericReportParameter generic = parameter as GenericReportParameter;
			if (generic != null && generic.Guid.HasValue)
			{
				BOItem bo = context.GetRef(generic.Guid.Value);
				if (bo != null)
					generic.Value = bo.ID;
				return;
			}

			ArrayReportParameter array = parameter as ArrayReportParameter;
			if (array != null && array.Guids != null && array.Guids.Count > 0)
			{
				// A null Value counts as empty. Each resolvable pair replaces the element equal to
				// its old ID, or adds the new ID when no element matches. For example, Value {5,
				// 9} with Guids [(5, gA)], where gA resolves to 31, becomes {31, 9}; pairs that do
				// not resolve leave Value as it is.
				List<object> lstValues = new List<object>(array.Value ?? new object[0]);
				foreach (Pair<int, Guid> pair in array.Guids)
				{
					BOItem bo = context.GetRef(pair.Second);
					if (bo == null)
						continue;
					// Only boxed int elements can match, because the comparison first checks for
					// int.
					int iIndex = lstValues.FindIndex(o => o is int && (int)o == pair.First);
					if (iIndex >= 0)
						lstValues[iIndex] = bo.ID;
					else
						lstValues.Add(bo.ID);
				}
				array.Value = lstValues.ToArray();
			}
		}

		#endregion

		/// <summary>
		/// Returns null when the assembly or type cannot be loaded, after logging the error. The
		/// cache key is the type name alone, so a second assembly defining the same name gets the
		/// first cached type.
		/// </summary>
		private Type FindType(string strAssemblyName, string strTypeName)
		{
			Type type = null;
			try
			{
				if (m_TypeCache == null)
					m_TypeCache = new Dictionary<string, Type>();

				if (!m_TypeCache.TryGetValue(strTypeName, out type))
				{
					AssemblyName assemblyName = new AssemblyName(strAssemblyName);
					Assembly assembly = Assembly.Load(assemblyName);
					type = assembly.GetType(strTypeName);
					m_TypeCache[strTypeName] = type;
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(string.Format("Could not load Type. AssmeblyName = {0}, TypeName = {1}", strAssemblyName, strTypeName), ex);
			}

			return type;
		}

	}
}
