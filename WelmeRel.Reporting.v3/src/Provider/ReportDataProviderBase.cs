using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using NLog;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Scheduling;
using Privitix.Scheduling.Parameters;
using WelmeRel.Online.Message;
using WelmeRel.Online.Reporting;
using WelmeRel.Reporting.v3.DAO;

namespace WelmeRel.Reporting.v3.Provider
{
	/// <summary>
	/// Base of the report data providers. A provider turns source data (messages, events) into
	/// rows of the report data store: its resolutions decide where a row ends (break), its columns
	/// give the values of a row. Processing runs day by day (ExecutionPlan) and key by key (e.g.
	/// per user); the state at the end of each day and key is kept as a checkpoint, so only days
	/// whose source data changed since are processed again. Each provider has a query
	/// (ProviderQuery) that reports use to read its rows.
	/// </summary>
	[BaseType(Description = "Report data provider")]
	public abstract class ReportDataProvider : BOItem, ILoadable
	{
		/// <summary>
		/// What the checkpoint keys (and the key columns of stored rows) of a provider are.
		/// </summary>
		[Flags]
		public enum StateKey
		{
			Undefined = 0,
			User = 1,
			EventRule = 2
		}

		/// <summary>
		/// Progress of processing (iCurrent of iTotal work units).
		/// </summary>
		public delegate void ProgressHandler(ReportDataProvider provider, int iTotal, int iCurrent, string strMessage, object oState);

		public event ProgressHandler OnUpdateProgress;

		private const string STATE_COLUMNS = "col";
		private const string STATE_BRANCHED_COLUMNS = "bcol";
		private const string STATE_RESOLUTIONS = "res";
		private const string STATE_SEGMENT_START = "SegmentStart";
		private const string STATE_SEGMENT_START_POSITION = "SegmentStartPosition";
		private const string TASK_GROUP = "ReportDataProviders";

		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		private ColumnMapping m_columns;
		private List<Resolution> m_lstResolutions;
		private bool m_bColumnsChanged;
		private ReportDataProviderContext m_context;
		private ReportProcessingCoordinator m_coordinator;
		private StateManagerDAOSQL m_stateDAO;
		private string m_strStateDAOKey;
		private DateTime m_dtStateDAOStart;
		private ReportDataStoreWriter m_dataStoreWriter;
		private DateTime m_dtSegmentStart = DateTime.MinValue;
		private Privitix.Geo.Position m_posSegmentStart;

		protected ReportDataProvider()
		{
			SetDaoObject(ReportingDAOFactory.GetDAOFactory().GetReportDataProviderDAO());
		}

		#region Stored properties

		protected ReportDataProviderDAOSQL ProviderDAO
		{
			get { return (ReportDataProviderDAOSQL)DaoBaseObject; }
		}

		public string Name
		{
			get { return ProviderDAO.Name; }
			set { ProviderDAO.Name = value; }
		}

		public string ProviderDescription
		{
			get { return ProviderDAO.Description; }
			set { ProviderDAO.Description = value; }
		}

		/// <summary>
		/// ID of the provider's query.
		/// </summary>
		public int QueryID
		{
			get { return ProviderDAO.QueryID; }
		}

		public bool ReadOnly
		{
			get { return ProviderDAO.ReadOnly; }
			set { ProviderDAO.ReadOnly = value; }
		}

		public bool Deleted
		{
			get { return ProviderDAO.Deleted; }
			set { ProviderDAO.Deleted = value; }
		}

		/// <summary>
		/// The provider's columns, mapped to data store slots.
		/// </summary>
		public ColumnMapping Columns
		{
			get
			{
				if (m_columns == null)
				{
					m_columns = new ColumnMapping(ReportDataStoreSchema.Columns);
					if (!IsNew)
					{
						foreach (Dictionary<string, object> diArgs in ProviderDAO.GetColumnArguments(ID))
						{
							Column column = TypeManager.Load(new LoadableType(diArgs, 0)) as Column;
							if (column != null)
								m_columns.Add(column);
						}
					}
				}
				return m_columns;
			}
		}

		/// <summary>
		/// Columns of a second row kind written next to the main one (forks); null when the
		/// provider has none.
		/// </summary>
		protected virtual ColumnMapping BranchedColumns
		{
			get { return null; }
		}

		/// <summary>
		/// The provider's resolutions (where rows break).
		/// </summary>
		public IList<Resolution> Resolutions
		{
			get
			{
				if (m_lstResolutions == null)
				{
					m_lstResolutions = new List<Resolution>();
					if (!IsNew)
					{
						foreach (Dictionary<string, object> diArgs in ProviderDAO.GetResolutionArguments(ID))
						{
							Resolution resolution = TypeManager.Load(new LoadableType(diArgs, 0)) as Resolution;
							if (resolution != null)
							{
								resolution.Provider = this;
								m_lstResolutions.Add(resolution);
							}
						}
					}
				}
				return m_lstResolutions;
			}
		}

		#endregion

		#region Provider definition

		/// <summary>
		/// Name of the provider kind shown to users.
		/// </summary>
		public abstract string ProviderTypeDisplayName { get; }

		/// <summary>
		/// The resolution a new provider starts with.
		/// </summary>
		public abstract Resolution DefaultResolution { get; }

		/// <summary>
		/// The columns a new provider starts with.
		/// </summary>
		public virtual IList<Column> DefaultColumns
		{
			get { return new List<Column>(); }
		}

		/// <summary>
		/// The data fields columns can read; the base gives the fields the resolutions provide.
		/// </summary>
		public virtual DataField[] Provides
		{
			get
			{
				List<DataField> lst = new List<DataField>();
				foreach (Resolution resolution in Resolutions)
				{
					foreach (DataField dataField in resolution.Provides)
					{
						if (!dataField.IsEmpty() && !lst.Contains(dataField))
							lst.Add(dataField);
					}
				}
				return lst.ToArray();
			}
		}

		public virtual bool SupportResolution(Resolution resolution)
		{
			return resolution != null;
		}

		/// <summary>
		/// What the checkpoint keys of the provider are.
		/// </summary>
		public virtual StateKey StateKeyColumns
		{
			get { return StateKey.Undefined; }
		}

		/// <summary>
		/// Columns (by name) and values identifying the stored rows of the key being processed.
		/// </summary>
		internal virtual IEnumerable<KeyValuePair<string, object>> DataKeyColumns
		{
			get { return new KeyValuePair<string, object>[0]; }
		}

		/// <summary>
		/// The user a checkpoint key belongs to.
		/// </summary>
		protected virtual int GetUserIDFromKey(string key)
		{
			return 0;
		}

		/// <summary>
		/// The provider's query over its stored rows.
		/// </summary>
		protected abstract ProviderQuery CreateProviderQuery();

		/// <summary>
		/// The provider's query as it is now (its SQL follows the current columns).
		/// </summary>
		public ProviderQuery GetProviderQueryForImporting()
		{
			return CreateProviderQuery();
		}

		public void SetupDefaultColumns()
		{
			Columns.Clear();
			Columns.Add(DefaultColumns);
			m_bColumnsChanged = true;
		}

		public void SetupDefaultResolution()
		{
			Resolutions.Clear();
			AddResolution(DefaultResolution);
		}

		public void AddResolution(Resolution resolution)
		{
			if (resolution == null)
				throw new ArgumentNullException("resolution", "resolution is null.");
			if (!SupportResolution(resolution))
				throw new NotSupportedException(string.Format("{0} does not support resolution {1}", GetType().Name, resolution.DisplayName));
			resolution.Provider = this;
			Resolutions.Add(resolution);
			m_bColumnsChanged = true;
		}

		/// <summary>
		/// Marks the columns as changed, so Update rewrites them and the provider's query.
		/// </summary>
		public void ColumnsChanged()
		{
			m_bColumnsChanged = true;
		}

		/// <summary>
		/// Saves the provider with its columns and resolutions, and writes its query.
		/// </summary>
		public override void Update()
		{
			bool bNew = IsNew;
			bool bRemoved = IsMarkedForRemoval;
			if (bNew && string.IsNullOrEmpty(Name))
				Name = GetType().Name;

			base.Update();

			if (bRemoved)
				return;

			if (bNew || m_bColumnsChanged || m_columns != null || m_lstResolutions != null)
			{
				ProviderDAO.SaveColumns(ID, Columns);
				ProviderDAO.SaveResolutions(ID, Resolutions);
			}

			ProviderQuery query = CreateProviderQuery();
			QueryWriter queryWriter = new QueryWriter(query);
			queryWriter.Update();
			if (ProviderDAO.QueryID != query.ID)
			{
				ProviderDAO.QueryID = query.ID;
				base.Update();
			}
			m_bColumnsChanged = false;

			if (bNew)
				RegisterEvents();
		}

		#endregion

		#region ILoadable

		public virtual void Load(LoadableType loadableType)
		{
			if (loadableType.InstanceID > 0)
				LoadByID(loadableType.InstanceID);
		}

		/// <summary>
		/// A provider kind gets one provider with its default columns and resolution, named after
		/// its type (the name is also its query's name, which takes no whitespace).
		/// </summary>
		public virtual void Install(LoadableType loadableType)
		{
			if (new ReportDataProviderReader().GetIDByName(GetType().Name) > 0)
				return;
			Name = GetType().Name;
			ProviderDescription = ProviderTypeDisplayName;
			SetupDefaultColumns();
			SetupDefaultResolution();
			Update();
		}

		public virtual void Upgrade(LoadableType loadableType)
		{
		}

		/// <summary>
		/// The column and resolution types a new provider starts with: installed first, so that
		/// Install stores them with their type IDs.
		/// </summary>
		public virtual List<Type> Dependencies
		{
			get
			{
				List<Type> lst = new List<Type>();
				foreach (Column column in DefaultColumns)
				{
					if (!lst.Contains(column.GetType()))
						lst.Add(column.GetType());
				}
				lst.Add(DefaultResolution.GetType());
				return lst;
			}
		}

		/// <summary>
		/// Subscribes the provider to the object events that make its data dirty.
		/// </summary>
		protected virtual void RegisterEvents()
		{
		}

		#endregion

		#region Processing

		/// <summary>
		/// The run being processed.
		/// </summary>
		public ReportDataProviderContext Context
		{
			get { return m_context; }
		}

		protected ReportProcessingCoordinator Coordinator
		{
			get { return m_coordinator; }
		}

		/// <summary>
		/// Processes the period of the context on this thread.
		/// </summary>
		public void Process(ReportDataProviderContext context)
		{
			using (ReportProcessingCoordinator coordinator = ReportProcessingCoordinator.BuildCoordinator(this, context, 1))
			{
				Process(context, coordinator);
				Exception e = coordinator.GetProcessingException();
				if (e != null)
					throw e;
			}
		}

		/// <summary>
		/// Processes the period of the context day by day, sharing the users of each day with the
		/// other workers of the coordinator. Errors are thrown (and logged in
		/// reportv3_data_provider_log).
		/// </summary>
		public void Process(ReportDataProviderContext context, ReportProcessingCoordinator coordinator)
		{
			if (context == null) throw new ArgumentNullException("context", "context is null.");
			if (coordinator == null) throw new ArgumentNullException("coordinator", "coordinator is null.");

			m_context = context;
			m_coordinator = coordinator;
			m_dataStoreWriter = context.DataStoreWriter ?? new ReportDataStoreWriter();

			PeroidicalParameter period = context.Period;
			DateTime dtFrom = period.PeriodStart;
			DateTime dtTo = period.PeriodEnd;

			ReportDataProviderLogWriterDAOSQL logDAO = DAOFactory.DatabaseType == "MSSQL" ? (ReportDataProviderLogWriterDAOSQL)new ReportDataProviderLogWriterDAOMSSQL() : new ReportDataProviderLogWriterDAOMySQL();
			int iLogID = logDAO.WriteBegin(context.ApplicationID, ID, dtFrom, dtTo, DateTime.UtcNow, true);
			string strResult = "ok";
			try
			{
				ExecutionPlan plan = ExecutionPlan.Create(context.ApplicationID, dtFrom, dtTo);
				coordinator.SetExecutionPlan(plan);
				while (coordinator.ExecutionPlan.HasSegments)
				{
					plan = coordinator.ExecutionPlan;
					context.Plan = plan;
					context.Period = new CustomPeriodParameter(plan.Start, plan.End, DaysInWeek.All);
					PreProcessClear(context);
					DoProcess(context);
					coordinator.SetExecutionPlan(coordinator.ExecutionPlan.Next());
				}
			}
			catch (Exception e)
			{
				strResult = e.Message;
				throw;
			}
			finally
			{
				context.Period = period;
				try
				{
					logDAO.WriteEnd(iLogID, DateTime.UtcNow, strResult, strResult != "ok");
				}
				catch (Exception e)
				{
					m_nlog.ErrorException("Failed to write the provider log", e);
				}
			}
		}

		/// <summary>
		/// Processes the current day (context.Period) of the plan.
		/// </summary>
		protected abstract void DoProcess(ReportDataProviderContext context);

		/// <summary>
		/// Runs before each day is processed.
		/// </summary>
		protected virtual void PreProcessClear(ReportDataProviderContext context)
		{
		}

		protected void UpdateProgress(int iTotal, int iCurrent, string strMessage, object oState)
		{
			if (OnUpdateProgress != null)
				OnUpdateProgress(this, iTotal, iCurrent, strMessage, oState);
		}

		#endregion

		#region Data fields, columns and resolutions

		/// <summary>
		/// The value of a data field for the current message: from a resolution that provides it,
		/// else from the provider.
		/// </summary>
		public object ResolveDataField(DataField field)
		{
			foreach (Resolution resolution in Resolutions)
			{
				foreach (DataField provided in resolution.Provides)
				{
					if (!provided.IsEmpty() && provided.Equals(field))
						return resolution.ResolveDataField(field);
				}
			}
			return DoResolveDataField(field);
		}

		protected virtual object DoResolveDataField(DataField field)
		{
			return null;
		}

		protected void ResetColumns()
		{
			Columns.Reset();
			if (BranchedColumns != null)
				BranchedColumns.Reset();
			m_dtSegmentStart = DateTime.MinValue;
			m_posSegmentStart = null;
		}

		protected void ResetResolutions()
		{
			foreach (Resolution resolution in Resolutions)
				resolution.Reset();
		}

		/// <summary>
		/// True when a resolution breaks on the current message; current is the first that did. A
		/// resolution that includes values when breaking has the columns take the message first.
		/// </summary>
		protected bool EvaluateResolutions(ReportDataProviderContext context, out Resolution current)
		{
			current = null;
			foreach (Resolution resolution in Resolutions)
			{
				if (resolution.Break(context, ResolveDataField))
				{
					current = resolution;
					if (resolution.IncludeValuesWhenBreaking)
						EvaluateColumns(context);
					return true;
				}
			}
			return false;
		}

		protected void EvaluateColumns(ReportDataProviderContext context)
		{
			m_MarkSegmentStart(context);
			Columns.EvaluateColumns(context, ResolveDataField, null);
			if (BranchedColumns != null)
				BranchedColumns.EvaluateColumns(context, ResolveDataField, null);
		}

		/// <summary>
		/// Lets the columns that need it see the message before the evaluation; true to go on.
		/// </summary>
		protected bool PreEvaluateColumns(ColumnMapping columns, ReportDataProviderContext context)
		{
			columns.PreEvaluateColumns(context, ResolveDataField);
			return true;
		}

		/// <summary>
		/// Lets the resolutions that need it see the message before the evaluation; true to go on.
		/// </summary>
		protected bool PreRunResolutions(ReportDataProviderContext context)
		{
			foreach (Resolution resolution in Resolutions)
			{
				if (resolution.RequiresPreRun)
					resolution.PreRun(context, ResolveDataField);
			}
			return true;
		}

		/// <summary>
		/// True when a resolution only breaks on values of other providers (the provider then adds
		/// no values of its own).
		/// </summary>
		protected bool HasUnmanagedResolution
		{
			get
			{
				foreach (Resolution resolution in Resolutions)
				{
					if (resolution.Unmanaged)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Names of the forks (branched row kinds) being written.
		/// </summary>
		protected virtual IEnumerable<string> GetActiveForks()
		{
			return new string[0];
		}

		/// <summary>
		/// Writes the values collected since the last break as a row from the start of the segment
		/// to the current message, and starts a new segment. A false break is the provisional row
		/// of a segment that is not complete yet. Returns the row's ID (0 when nothing was
		/// collected).
		/// </summary>
		protected long CollectAndWriteResults(ReportDataProviderContext context, bool bTrueBreak, bool bFalseBreak)
		{
			return CollectAndWriteResults(context, bTrueBreak, bFalseBreak, null);
		}

		protected long CollectAndWriteResults(ReportDataProviderContext context, bool bTrueBreak, bool bFalseBreak, string strForkName)
		{
			ColumnMapping columns = strForkName == null ? Columns : BranchedColumns;
			if (columns == null || !columns.HaveValues)
				return 0;

			GateMessage message = context.Variables.CurrentMessage;
			DateTime dtEnd = message != null && message.TrackPoint != null ? message.TrackPoint.UTC : context.Period.PeriodEnd;
			Privitix.Geo.Position posEnd = message != null && message.TrackPoint != null ? message.TrackPoint.Position : null;
			DateTime dtStart = m_dtSegmentStart == DateTime.MinValue ? dtEnd : m_dtSegmentStart;

			Dictionary<DbColumn, object> values = columns.Flush(context);
			ReportDataStoreWriter.Record record = m_dataStoreWriter.AddRecord(ID, context.ApplicationID, dtStart, dtEnd, bTrueBreak && !bFalseBreak,
				m_posSegmentStart ?? posEnd, posEnd, values);
			m_dataStoreWriter.Update();

			if (!bFalseBreak)
			{
				m_dtSegmentStart = dtEnd;
				m_posSegmentStart = posEnd;
			}
			return record.ID;
		}

		private void m_MarkSegmentStart(ReportDataProviderContext context)
		{
			if (m_dtSegmentStart != DateTime.MinValue)
				return;
			GateMessage message = context.Variables.CurrentMessage;
			if (message != null && message.TrackPoint != null)
			{
				m_dtSegmentStart = message.TrackPoint.UTC;
				m_posSegmentStart = message.TrackPoint.Position;
			}
		}

		#endregion

		#region Stored data

		/// <summary>
		/// Removes the provider's rows of the application that start in the period and belong to
		/// the given key columns (by column name).
		/// </summary>
		protected void Clear(int iApplicationID, DateTime dtFrom, DateTime dtTo, IEnumerable<KeyValuePair<string, object>> dataKeyColumns)
		{
			Dictionary<string, object> diKeys = new Dictionary<string, object>();
			foreach (KeyValuePair<string, object> key in dataKeyColumns)
			{
				Column column = Columns.GetColumn(key.Key);
				if (column != null && !DbColumn.IsEmpty(column.ReportDataStoreSlot))
					diKeys[column.ReportDataStoreSlot.ColumnName] = key.Value;
			}
			(m_dataStoreWriter ?? new ReportDataStoreWriter()).Clear(ID, iApplicationID, dtFrom, dtTo, diKeys);
		}

		/// <summary>
		/// Removes all stored rows and checkpoints of the provider in the period.
		/// </summary>
		public void Clear(DateTime dtFrom, DateTime dtTo)
		{
			new ReportDataStoreWriter().Clear(ID, dtFrom, dtTo);
			m_StateDAO().ExecuteNonQuery("DELETE FROM reportv3_data_provider_state WHERE report_data_provider_id = ? AND state_checkpoint >= ? AND state_checkpoint <= ?", ID, dtFrom.Date, dtTo.Date);
		}

		protected void DeleteRecord(long lID)
		{
			(m_dataStoreWriter ?? new ReportDataStoreWriter()).DeleteRecord(lID);
		}

		#endregion

		#region Checkpoints

		private StateManagerDAOSQL m_StateDAO()
		{
			return ReportingDAOFactory.GetDAOFactory().GetStateManagerDAO();
		}

		/// <summary>
		/// The checkpoint states of a key for the current day (its start and end) are held by one
		/// DAO until the key changes.
		/// </summary>
		private StateManagerDAOSQL m_StateDAOFor(string strKey)
		{
			ExecutionPlan plan = m_context.Plan;
			if (m_stateDAO == null || m_strStateDAOKey != strKey || m_dtStateDAOStart != plan.Start)
			{
				m_stateDAO = m_StateDAO();
				m_stateDAO.LoadByProvider(ID, m_context.ApplicationID, plan.Start, plan.End, strKey);
				m_strStateDAOKey = strKey;
				m_dtStateDAOStart = plan.Start;
			}
			return m_stateDAO;
		}

		/// <summary>
		/// The state at the start of the current day (the end of the day before).
		/// </summary>
		protected State LoadState(string strKey)
		{
			return m_StateDAOFor(strKey).GetSate(strKey, m_context.Plan.Start);
		}

		/// <summary>
		/// The state stored at the end of the current day by an earlier run (empty when none).
		/// </summary>
		protected State LoadEndState(string strKey)
		{
			return m_StateDAOFor(strKey).GetSate(strKey, m_context.Plan.End);
		}

		/// <summary>
		/// Keeps the state as the end of the current day (stored by PersistState).
		/// </summary>
		protected void WriteState(string strKey, State state)
		{
			m_StateDAOFor(strKey).SaveState(strKey, m_context.Plan.End, state);
		}

		/// <summary>
		/// Marks the end state of the current day as processed now.
		/// </summary>
		protected void TouchState(string strKey)
		{
			m_StateDAOFor(strKey).TouchState(strKey, m_context.Plan.End);
		}

		protected void PersistState(string strKey)
		{
			m_StateDAOFor(strKey).Update();
		}

		/// <summary>
		/// Marks the checkpoints after the current day up to dtUntil as not processed.
		/// </summary>
		protected void SetNextStateDirty(string strKey, DateTime dtUntil)
		{
			m_StateDAOFor(strKey).SetStateDirty(strKey, m_context.Plan.End, dtUntil, SqlDateTime.MinValue.Value);
		}

		/// <summary>
		/// Puts the columns' and resolutions' states (and the open segment) into the state.
		/// </summary>
		protected void SaveState(State state)
		{
			Columns.SaveState(state, STATE_COLUMNS);
			if (BranchedColumns != null)
				BranchedColumns.SaveState(state, STATE_BRANCHED_COLUMNS);
			foreach (Resolution resolution in Resolutions)
			{
				state[resolution.ID.ToString(CultureInfo.InvariantCulture), STATE_RESOLUTIONS] = resolution.SaveState();
			}
			state[STATE_SEGMENT_START] = m_dtSegmentStart == DateTime.MinValue ? (object)null : m_dtSegmentStart;
			state[STATE_SEGMENT_START_POSITION] = m_posSegmentStart == null ? null : new double[] { m_posSegmentStart.Longitude, m_posSegmentStart.Latitude, m_posSegmentStart.Altitude };
		}

		/// <summary>
		/// Restores the columns' and resolutions' states (and the open segment) from a state.
		/// </summary>
		protected virtual void RestoreState(State state)
		{
			Columns.RestoreState(state, STATE_COLUMNS);
			if (BranchedColumns != null)
				BranchedColumns.RestoreState(state, STATE_BRANCHED_COLUMNS);
			foreach (Resolution resolution in Resolutions)
			{
				object o = state[resolution.ID.ToString(CultureInfo.InvariantCulture), STATE_RESOLUTIONS];
				if (o != null)
					resolution.RestoreState(o);
			}
			object oStart = state[STATE_SEGMENT_START];
			m_dtSegmentStart = oStart is DateTime ? DateTime.SpecifyKind((DateTime)oStart, DateTimeKind.Utc) : DateTime.MinValue;
			double[] arrPos = state[STATE_SEGMENT_START_POSITION] as double[];
			m_posSegmentStart = arrPos != null && arrPos.Length == 3 ? new Privitix.Geo.Position(arrPos[0], arrPos[1], arrPos[2]) : null;
		}

		/// <summary>
		/// Marks the checkpoints of the keys (all keys when none are given) in the period as not
		/// processed.
		/// </summary>
		public void SetState(int iApplicationID, string[] keys, DateTime dtFrom, DateTime dtTo)
		{
			m_StateDAO().SetState(keys, iApplicationID, ID, dtFrom, dtTo);
		}

		#endregion

		#region Dirty data

		/// <summary>
		/// From when the stored data of the period is out of date for the parameters' users, and
		/// whether the period was processed at all.
		/// </summary>
		public DirtyInfo IsPeriodDirty(int iApplicationID, DateTime dtFrom, DateTime dtTo, ParameterValues parameters)
		{
			ReportDataProviderLogReaderDAOSQL logReader = ReportingDAOFactory.GetDAOFactory().GetReportDataProviderLogReaderDAO();
			// The data is out of date when it changed after the run that processed this period: a
			// later run of another period did not process positions stored for this one as history.
			DateTime dtLastRun = logReader.GetPeriodRunTimeStamp(ID, iApplicationID, dtFrom, dtTo);
			bool bProcessed = dtLastRun != DateTime.MinValue;
			List<int> lstUsers = parameters == null ? new List<int>() : parameters.GetUsersInParameters();
			DateTime dtDirtyFrom = GetDirtyFrom(iApplicationID, lstUsers, dtFrom, dtTo, dtLastRun == DateTime.MinValue ? SqlDateTime.MinValue.Value : dtLastRun, 1);
			return new DirtyInfo(dtDirtyFrom, bProcessed);
		}

		/// <summary>
		/// The earliest time in the period whose source data changed after dtLastProcessed
		/// (MaxValue: nothing changed).
		/// </summary>
		protected virtual DateTime GetDirtyFrom(int iApplicationID, List<int> lstUserIDs, DateTime dtPeriodStart, DateTime dtPeriodEnd,
			DateTime dtLastProcessed, int iSearchToleranceDays)
		{
			return DateTime.MaxValue;
		}

		/// <summary>
		/// When the provider last finished processing for the application (MinValue: never).
		/// </summary>
		public DateTime GetLastRunTimeStamp(int iApplicationID)
		{
			return ReportingDAOFactory.GetDAOFactory().GetReportDataProviderLogReaderDAO().GetLastRunTimeStamp(ID, iApplicationID);
		}

		/// <summary>
		/// True when the parameters scope the data the way the provider's keys need (users for a
		/// per-user provider, event rules for a per-rule provider); missing lists what is not.
		/// </summary>
		public bool IsTyped(ParameterValues parameters, out List<string> missing)
		{
			missing = new List<string>();
			if ((StateKeyColumns & StateKey.User) == StateKey.User)
			{
				bool bHasUsers = false;
				foreach (ReportParameter p in parameters.GetParameterByType(ParameterValues.TypedParameters.Users.ToString()))
				{
					bHasUsers = p != null;
					if (bHasUsers) break;
				}
				if (!bHasUsers)
				{
					foreach (ReportParameter p in parameters.GetParameterByType(ParameterValues.TypedParameters.Tags.ToString()))
					{
						bHasUsers = p != null;
						if (bHasUsers) break;
					}
				}
				if (!bHasUsers)
					missing.Add(ParameterValues.TypedParameters.Users.ToString());
			}
			if ((StateKeyColumns & StateKey.EventRule) == StateKey.EventRule)
			{
				bool bHasRules = false;
				foreach (ReportParameter p in parameters.GetParameterByType(ParameterValues.TypedParameters.EventRules.ToString()))
				{
					bHasRules = p != null;
					if (bHasRules) break;
				}
				if (!bHasRules)
					missing.Add(ParameterValues.TypedParameters.EventRules.ToString());
			}
			return missing.Count == 0;
		}

		#endregion

		#region Scheduling

		private string m_TaskID(int iApplicationID)
		{
			return string.Format(CultureInfo.InvariantCulture, "ReportDataProvider_{0}_{1}", ID, iApplicationID);
		}

		/// <summary>
		/// Schedules nightly processing of the provider for the application.
		/// </summary>
		public void Schedule(int iApplicationID)
		{
			SchedulerManager schedulerManager = new SchedulerManager();
			using (IScheduler scheduler = schedulerManager.GetDefaultScheduler())
			{
				m_Schedule(scheduler, iApplicationID);
			}
		}

		private void m_Schedule(IScheduler scheduler, int iApplicationID)
		{
			Dictionary<string, ITaskParameter> parameters = new Dictionary<string, ITaskParameter>();
			parameters.Add("ReportDataProviderID", new GenericParameter(ID));
			parameters.Add("ApplicationID", new GenericParameter(iApplicationID));
			scheduler.Schedule(new TaskDescription(m_TaskID(iApplicationID), TASK_GROUP, typeof(ReportDataProviderScheduledTask), parameters),
				new Privitix.Scheduling.Triggers.DailyTrigger(2, 0, 0, 0, true));
		}

		public void CancelScheduling(int iApplicationID)
		{
			SchedulerManager schedulerManager = new SchedulerManager();
			using (IScheduler scheduler = schedulerManager.GetDefaultScheduler())
			{
				ITaskDescription task = scheduler.GetTask(m_TaskID(iApplicationID));
				if (task != null)
					scheduler.RemoveTask(task);
			}
		}

		/// <summary>
		/// True when processing is scheduled for the application (with bCheckTrigger, only when
		/// the task also has a trigger).
		/// </summary>
		public bool IsScheduled(int iApplicationID, bool bCheckTrigger)
		{
			SchedulerManager schedulerManager = new SchedulerManager();
			using (IScheduler scheduler = schedulerManager.GetDefaultScheduler())
			{
				string strTaskID = m_TaskID(iApplicationID);
				if (scheduler.GetTask(strTaskID) == null)
					return false;
				return !bCheckTrigger || scheduler.GetTrigger(strTaskID) != null;
			}
		}

		/// <summary>
		/// Schedules the provider's tasks again on the scheduler (with the current trigger).
		/// </summary>
		public void Reschedule(IScheduler scheduler)
		{
			string strPrefix = string.Format(CultureInfo.InvariantCulture, "ReportDataProvider_{0}_", ID);
			List<int> lstApplications = new List<int>();
			foreach (ITaskDescription task in scheduler.GetTasks(TASK_GROUP))
			{
				int iApplicationID;
				if (task.TaskID.StartsWith(strPrefix) && int.TryParse(task.TaskID.Substring(strPrefix.Length), out iApplicationID))
					lstApplications.Add(iApplicationID);
			}
			foreach (int iApplicationID in lstApplications)
			{
				ITaskDescription task = scheduler.GetTask(m_TaskID(iApplicationID));
				if (task != null)
					scheduler.RemoveTask(task);
				m_Schedule(scheduler, iApplicationID);
			}
		}

		#endregion

		public override string ToString()
		{
			return string.Format("{0}[{1}] {2}", GetType().Name, ID, Name);
		}
	}
}
