using System;
using System.Collections.Generic;

using Privitix.DAO;
using NLog;

using Privitix.Serialization;
using Privitix.Reflection;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Accumulator.DAO;
using Privitix.ObjectEvent;
using WelmeRel.Online.Accumulator.Command;

namespace WelmeRel.Online.Accumulator
{
	/// <summary>
	/// Abstract class for updating an accumulator.
	/// </summary>
	[BaseType(Description="Accumulates data")]
	[Serialize]
	public abstract class Accumulator : AccumulatorWriter
	{
		private bool m_bIsRunning = false;

		public Accumulator()
		{
		}

		/// <summary>
		/// Active an accumulator and start it measure every received message.
		/// </summary>
		public void Start(AccumulatorManager recorder, NmeaConnection connection)
		{
			// The running flag is set only after DoStart returns, so a throwing DoStart leaves the
			// accumulator reported as not running.
			DoStart(recorder, connection);
			m_bIsRunning = true;
		}

		/// <summary>
		/// Stops the accumulator and disposes it.
		/// </summary>
		public void Stop(AccumulatorManager recorder, NmeaConnection connection)
		{
			// The flag is cleared and the object disposed even when DoStop throws, so a failed
			// stop never leaves a disposed-looking accumulator marked as running.
			try
			{
				DoStop(recorder, connection);
			}
			finally
			{
				m_bIsRunning = false;
				this.Dispose();
			}
		}

		protected abstract void DoStart(AccumulatorManager recorder, NmeaConnection connection);
		protected abstract void DoStop(AccumulatorManager recorder, NmeaConnection connection);
		public abstract string UnitName { get; }
		public abstract string MeasureKey { get; }
		public abstract string ClassNameLocaleKey { get; }
		public abstract IEnumerable<SettingDefinition> DefinedSettings { get; }
		public abstract RecordingFilter Filter { get; }

		#region IsRunning
		/// <summary>
		/// Whether this accumulator is currently recording values
		/// </summary>
		public virtual bool IsRunning
		{
			get { return m_bIsRunning; }
		}
		#endregion

		#region ID
		/// <summary>
		/// Get the id of this accumulator
		/// </summary>
		[Serialize("id")]
		public override int ID
		{
			get
			{
				return base.ID;
			}
		}
		#endregion
		
		#region AccumulatorTypeIDSerialized
		/// <summary>
		/// Gets the type of accumulator we are reading data for.
		/// </summary>
		[Serialize("type_id")]
		public int AccumulatorTypeIDSerialized
		{
			get
			{
				return this.AccumulatorTypeID;
			}
		}
		#endregion

		#region AccumulatorTypeName
		/// <summary>
		/// Gets the type name of the accumulator, i.e. "Mileage", "Milage foreign country", "Average Speed" etc
		/// </summary>
		[Serialize("type_name")]
		public string AccumulatorTypeName
		{
			get
			{
				return this.Type.Name;
			}
		}
		#endregion

		#region MeasureKeySerialized
		/// <summary>
		/// Get the measure key
		/// </summary>
		[Serialize("measure_key")]
		public string MeasureKeySerialized
		{
			get
			{
				return MeasureKey;
			}
		}
		#endregion

		#region UserEditable
		/// <summary>
		/// Returns a boolean whether the accumulator should be allowed to be recalibrated
		/// </summary>
		public virtual bool UserEditable
		{
			get { return true; }
		}
		#endregion

		#region AccumulatorInfo
		/// <summary>
		/// Class for passing Accumulatorinfo object
		/// </summary>
		public class AccumulatorInfo
		{
			private int m_iID;
			private DateTime m_dtMax;
			private DateTime m_dtMin;

			public AccumulatorInfo (int iID, DateTime dtMin, DateTime dtMax)
			{
				m_iID = iID;
				m_dtMin = dtMin;
				m_dtMax = dtMax;
			}

			public int ID
			{
				get{return m_iID;}
			}

			public DateTime MaxTime
			{
				get{return m_dtMax;}
			}

			public DateTime MinTime
			{
				get{return m_dtMin;}
			}
			

			/// <summary>
			/// An ID of zero or below means the info row has not been saved yet.
			/// </summary>
			public bool IsNew
			{
				get { return ID <= 0; }
			}

			/// <summary>
			/// Widens the span to include the time; a MinValue minimum counts as unset, so the
			/// first time added always becomes the minimum.
			/// </summary>
			public void Add(DateTime time)
			{
				if (m_dtMin == DateTime.MinValue || time < m_dtMin)
				{
					m_dtMin = time;
				}
				if (time > m_dtMax)
				{
					m_dtMax = time;
				}
			}
		}

		public AccumulatorInfo CurrentAccumulatorInfo
		{
			get
			{
				return this.WriterDAO.AccumulatorInfo;
			}
		}
		#endregion

		#region Setting
		/// <summary>
		/// Provides information about an accumulator setting, such as its name, default value and a locale key
		/// </summary>
		[Serialize]
		public class SettingDefinition : Jayrock.Json.Conversion.IJsonExportable
		{
			/// <summary>
			/// Name of the property, used to find the right getter and setter methods
			/// </summary>
			[Serialize]
			public string Name { get; set; }

			/// <summary>
			/// Locale key that maps to the name of the setting group header, or if no grouping is
			/// present thenp maps to the name of the setting
			/// </summary>
			[Serialize]
			public string LocaleKey { get; set; }

			/// <summary>
			/// Locale key for the measure, i.e. KM, hours etc
			/// </summary>
			[Serialize]
			public string MeasureKey { get; set; }

			/// <summary>
			/// Human readable description of the setting
			/// </summary>
			[Serialize]
			public string Description { get; set; }

			/// <summary>
			/// The default value the setting should introduce with. Note all values will be serialized
			/// as strings.
			/// </summary>
			[Serialize]
			public object DefaultValue { get; set; }

			/// <summary>
			/// The minimum possible value. Should be set to -1 for no minimum value
			/// </summary>
			[Serialize]
			public object MinimumValue { get; set; }

			/// <summary>
			/// A dictionary of the possible values the setting can have, with a locale key as the
			/// keys and the actual setting value that maps to the locale key as the value.
			/// 
			/// If this list is empty then any value supported by the value base type the setting has
			/// is possible.
			/// </summary>
			[Serialize]
			public Dictionary<string, object> PossibleValues { get; set; }

			/// <summary>
			/// True if the settings can have different settings per each user, false if
			/// the settings are shared by all users.
			/// </summary>
			[Serialize]
			public bool PerUser { get; set; }

			/// <summary>
			/// Constructor of a readonly accumulator setting, use the derived classes when
			/// creating a changeable settings
			/// </summary>
			/// <param name="strName">Name of the property, ex "CalibrationFactor"</param>
			/// <param name="strLocaleKey">Name of the locale key, ex "settings_calibrationFactor"</param>
			/// <param name="defaultValue">The default value of the setting</param>
			/// <param name="strDescription">Human-readable description of the setting</param>
			public SettingDefinition(string strName, string strLocaleKey, string strDescription, string strMeasureKey, object defaultValue, bool perUser)
			{
				this.Name = strName;
				this.LocaleKey = strLocaleKey;
				this.Description = strDescription;
				this.MeasureKey = strMeasureKey;
				this.DefaultValue = defaultValue;
				this.MinimumValue = null;
				this.PerUser = perUser;
				this.PossibleValues = null;
			}

			public void Export(Jayrock.Json.Conversion.ExportContext context, Jayrock.Json.JsonWriter writer)
			{
				Privitix.Serialization.Json.Serialize(this, writer);
			}
		}
		#endregion

		public virtual AccumulatorData GetCurrentData()
		{
			return new AccumulatorData(0, this.ID, this.Type.Name, LatestValue, GetAccumulatedDelta(), WriterDAO.AccumulatorInfo.MaxTime, MeasureKey);
		}

		protected virtual double GetAccumulatedDelta()
		{
			return DAO.AccumulatedDelta;
		}

		public virtual bool SupportsNegativeInterval { get { return false; } }

		private static NLog.Logger m_log = NLog.LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Readings at or before the latest recorded time are ignored, so out-of-order or duplicate
		/// readings never move the counter backwards in history.
		/// </summary>
		public virtual void AddValue(double dblValue, DateTime time, bool bForceSave)
		{
			if (this.WriterDAO.AccumulatorInfo.MaxTime < time)
			{
				// Must run before the save decision, because a new day switches to a fresh,
				// unsaved info and a fresh info always forces a save.
				AssertAccumulatorInfo(time);

				// A forced save, a fresh info or a reading that passes the filter is stored;
				// otherwise only the info's time span is widened.
				if (bForceSave || this.WriterDAO.AccumulatorInfo.IsNew || Filter.CheckAddData(dblValue, time))
				{
					WriterDAO.Add(dblValue, time);
					WriterDAO.Update();
					this.LatestRecorderValue = dblValue;
					this.AccumulatorInfoID = WriterDAO.AccumulatorInfo.ID;
				}
				else
				{
					WriterDAO.AccumulatorInfo.Add(time);
				}

				// The latest value is updated even when the reading is filtered out and not
				// stored.
				LatestValue = dblValue;
			}
		}

		/// <summary>
		/// Starts a new info once the reading falls on a different calendar day than the current
		/// info's latest time, so each info covers a single day.
		/// </summary>
		protected virtual void AssertAccumulatorInfo(DateTime time)
		{
			if (!WriterDAO.AccumulatorInfo.IsNew && time.Date != this.WriterDAO.AccumulatorInfo.MaxTime.Date)
			{
				this.WriterDAO.NewAccumulatorInfo();
			}
		}

		/// <summary>
		/// Removes system corrections in the range and then adds one system correction at the end
		/// time equal to what was removed, so the value at "to" stays unchanged. For example, 10
		/// before and 4 after gives a correction of 6.
		/// </summary>
		public virtual void Truncate(DateTime from, DateTime to)
		{
			AccumulatorData before = new AccumulatorDataReader().GetValue(ID, to, CorrectionKind.System);

			// Nothing is written when no corrections were cleared.
			if (this.WriterDAO.ClearCorrections(ID, from, to, CorrectionKind.System) > 0)
			{
				AccumulatorData after = new AccumulatorDataReader().GetValue(ID, to, CorrectionKind.System);
				WriterDAO.Correct(before.ID, before.Value - after.Value, to, CorrectionKind.System);
				WriterDAO.Update();
			}
		}

		public virtual void Correct(double dblNewValue,DateTime time)
		{
			Correct(dblNewValue, time, CorrectionKind.User);
		}

		public int ClearCorrections(DateTime from, DateTime to, CorrectionKind kind)
		{
			return this.WriterDAO.ClearCorrections(ID, from, to, kind);
		}

		/// <summary>
		/// Applies the difference between the wanted value and the current corrected value at that
		/// time. For example, a value of 100 and a wanted 120 gives a correction of +20.
		/// </summary>
		public virtual void Correct(double dblNewValue, DateTime time, CorrectionKind kind)
		{
			AccumulatorData data = new AccumulatorDataReader().GetValue(ID, time);

			// Without any earlier record, a zero reading is forced in so the correction has a
			// record to attach to.
			if (data.ID == 0)
			{
				AddValue(0, time, true);
				data = new AccumulatorDataReader().GetValue(ID, time);
			}
			else if (Math.Abs((time - data.TimeStamp).TotalDays) > 1)
			{
				AddValue(data.RawValue, time, true);
				data = new AccumulatorDataReader().GetValue(ID, time);
			}
			
			// Nothing is corrected if no record could be found or created.
			if (data.ID > 0)
			{
				double dblDelta = dblNewValue - data.Value;

				CorrectDelta(data.ID, dblDelta, time, kind);
			}
		}

		protected virtual void CorrectDelta(long lDataID, double dblDelta, DateTime time, CorrectionKind kind)
		{
			this.WriterDAO.Correct(lDataID, dblDelta, time, kind);
			WriterDAO.Update();

			UpdateCurrentvalue();

			// Only user corrections raise the recalibration event; system corrections are silent.
			if (kind == CorrectionKind.User)
			{
				(new ObjectEventManager()).Signal(new AccumulatorEventPublisher(ID, UserID, time, kind),
					AccumulatorEventPublisher.CORRECTED,
					dblDelta);
			}
		}

		/// <summary>
		/// Reloads the total correction as of the latest time and stores it as the accumulated
		/// delta.
		/// </summary>
		protected void UpdateCurrentvalue()
		{
			AccumulatorData updated = new AccumulatorDataReader().GetValue(ID, DateTime.MaxValue);
			this.DAO.AccumulatedDelta = updated.Correction;
			this.Update();

			
			// A stopped accumulator asks for a refresh, and inside a transaction this waits until
			// the transaction is done so that a rollback sends no refresh.
			if (!this.IsRunning)
			{
				Transaction t = Transaction.GetThreadTransaction();
				if (t != null)
				{
					t.TransactionDone += new Transaction.TransactionDoneHandler(_DoReset);
				}
				else
				{
					_DoReset(null, true);
				}
			}
		}

		/// <summary>
		/// Runs only on success; errors are logged and not rethrown, and the handler always unhooks
		/// itself from the transaction.
		/// </summary>
		private void _DoReset(Transaction transaction, bool bSuccess)
		{
			try
			{
				if (bSuccess)
					{
						RefreshAccumulatorCmdBuilder cmdBuilder = new RefreshAccumulatorCmdBuilder(this.UserID, this.ID);
						if (GateApplication.IsService) WelmeRelClientDirect.Execute(cmdBuilder);
						else WelmeRelClientTrust.Execute(cmdBuilder);
					}
			}
			catch (Exception exception)
			{
				NLog.LogManager.GetCurrentClassLogger().ErrorException("Error resetting accumulator", exception);
			}
			finally
			{
				if (transaction != null)
					transaction.TransactionDone -= new Transaction.TransactionDoneHandler(_DoReset);
			}
		}

		public virtual void Initiate(double dblInitValue, DateTime time, LongTaskProgressDelegate progress)
		{
		}

		public delegate void LongTaskProgressDelegate(int iTotalSteps, int iCurrentStep, string stepDescription, string strCustomState);

		#region LoadFromObject
		/// <summary>
		/// Loads nothing unless the field is present.
		/// </summary>
		public override void Load(LoadableType loadableType)
		{
			if (loadableType.ContainsField("accumulator_id"))
			{
				this.LoadByID(loadableType.GetInteger("accumulator_id"));
			}
		}
		#endregion

		public static int ClearDataForInfoID(int iAccumulatorInfoID, int iCount)
		{
			AccumulatorDAOSQL dao = new AccumulatorDAOSQL();
			return dao.ClearDataForInfoID(iAccumulatorInfoID, iCount);
		}
	}
}
