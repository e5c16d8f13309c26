using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Data.Common;
using Privitix.Geo;
using Privitix.Profiling;
using NLog;

namespace Privitix.DAO
{
	/// <summary>
	/// DAOReader is a a base class intended to implement a common interface
	/// against the database servers. 
	/// 
	/// Enables functionality supporting mutiple active readers (MARS) or
	/// a single active reader per connection.
	/// 
	/// Use: Implement this class and implement GetSQLCommand() to return
	/// the SQL Command to query the DB with. When processing the commands,
	/// use a concret object calling the Execute() function and scan the
	/// result with a foreach() construction.
	/// </summary>
	public abstract class DAOReaderBase
	{
		protected enum IndexHintTarget
		{
			MSSQL,
			MySQL,
			Both
		}
		#region Members
		private static NLog.Logger _nlog = NLog.LogManager.GetCurrentClassLogger();

		// Keep track of the active reader
		private IDataReader _reader = null;

		// Members to cache common variables that are needed to 
		// determine if columns are available in the dataset
		private bool _bContainsMilliseconds = false;
		private bool _bContainsTrackDataID = false;
		private bool _bContainsValid = false;
		private bool _bTrackPointRead = false;
		private Dictionary<string, bool> _diContainsColumn = new Dictionary<string, bool>();
		// Debug spy
		private static DateTime _dtLastDebugTable1 = DateTime.MinValue;
		private static DateTime _dtLastDebugTable2 = DateTime.MinValue;
		#endregion

		public DAOReaderBase()
			: this(false)
		{
		}
		protected DAOReaderBase(bool bUseTransaction)
		{

		}

		/// <summary>
		/// The SQL literal helpers of DAOBase, for readers that build their SQL text.
		/// </summary>
		protected static string BuildDateTimeString(DateTime dtUTC)
		{
			return DAOBase.BuildDateTimeString(dtUTC);
		}

		protected static string BuildWhereInSQLString<T>(IEnumerable<T> TArrValue)
		{
			return DAOBase.BuildWhereInSQLString<T>(TArrValue);
		}
		/// <summary>
		/// Values for the ? placeholders of the next query; Execute takes them (and clears them)
		/// when its enumeration starts.
		/// </summary>
		private object[] _arrSqlValues = null;

		#region Excecute
		/// <summary>
		/// Runs the query of GetSqlCommand with the values bound, in order, to its ? placeholders.
		/// </summary>
		protected IEnumerable Execute(params object[] arrValues)
		{
			_arrSqlValues = arrValues;
			return Execute();
		}

		/// <summary>
		/// An iterator: nothing runs until enumeration starts, and the connection is released only
		/// when enumeration ends or the enumerator is disposed, so callers that stop early must
		/// dispose it.
		/// </summary>
		public virtual IEnumerable Execute()
		{
			// Initialize DAO properties such as Cached columns
			m_resetCachedValues();

			DAOConnector conn = null;
			Transaction trans = null;

			// Ask what transaction this thread currently has ongoing
			trans = Transaction.GetThreadTransaction();

			// Get a DB connection
			conn = DAOFactory.ResolveConnection();

			// Create a DB Command
			DbCommand dbCmd = conn.CreateCommand();

			string sql = GetSqlCommand();
			
			dbCmd.CommandText = sql;

			object[] arrValues = _arrSqlValues;
			_arrSqlValues = null;
			if (arrValues != null)
			{
				foreach (object oValue in arrValues)
				{
					DbParameter param = dbCmd.CreateParameter();
					param.Value = oValue ?? DBNull.Value;
					dbCmd.Parameters.Add(param);
				}
			}

			// If a transaction is active on this thread, use it
			System.Data.Common.DbTransaction nativeTransaction = (trans != null) ? trans.NativeTransaction : null;
			dbCmd.Connection = conn.Connection;
			if (nativeTransaction != null)
				dbCmd.Transaction = nativeTransaction;

			_reader = null;

			ProfilerManager.Profile("SELECT", DAOBase.GetProfilingSelectLabel(dbCmd.CommandText));
			try
			{
				try
				{
					bool bRetry = false;
					do
					{
						try
						{
							// Connections without MARS have their reader wrapped in
							// MarsDataReader.
							if (!conn.SupportsMars)
							{
								_reader = new MarsDataReader(dbCmd.ExecuteReader());
							}
							else
							{
								_reader = dbCmd.ExecuteReader();
							}
							bRetry = false;
						}
						catch (Exception e)
						{
							// RetryConnect decides whether to try again, given the exception and
							// whether this was already a retry; on retry the command is pointed at
							// the possibly new connection.
							bRetry = conn.RetryConnect(e, bRetry);
							if (bRetry)
								dbCmd.Connection = conn.Connection;
						}
					} while (bRetry);
				}
				catch (Exception e)
				{
					// The connection is released here because the ConnContainer that would release
					// it has not been created yet.
					DAOFactory.ReleaseConnection(conn);
					_nlog.Error(dbCmd.CommandText);
					throw new ReaderDBException("Error executing reader", e);
				}

				using (ConnContainer container = new ConnContainer(conn, _reader))
				{
					bool bHasRow = true;
					bool bRetryRead = false;
					do
					{
						try
						{
							// Only the first Read is retried; later read failures are wrapped and
							// rethrown.
							bHasRow = _reader.Read();
							bRetryRead = false;
						}
						catch (Exception e)
						{
							bRetryRead = conn.RetryConnect(e, bRetryRead);
							if (bRetryRead)
								dbCmd.Connection = conn.Connection;
						}
					} while (bRetryRead);

					while (bHasRow)
					{
						// The same reader is yielded for every row, so values must be read before
						// advancing and the reader must not be kept.
						yield return _reader;	// Returns the current reader 

						try
						{
							bHasRow = _reader.Read();
						}
						catch (Exception e)
						{
							_nlog.Error(dbCmd.CommandText);
							throw new ReaderDBException("Error reading result from database", e);
						}
					}
				}
			}
			finally
			{
				// Disposed here, on the reading thread: a command left to the finalizer frees its
				// statement handle on the finalizer thread, which the ODBC driver does not allow
				// while another thread uses the connection.
				dbCmd.Dispose();
				ProfilerManager.EndProfile("SELECT");
			}
		}
		#endregion

		/// <summary>
		/// By this stage derived objects should have constructed the command that
		/// string should be constructed in this function. This function will be
		/// called each time the class is executed so that it is possible to keep
		/// a class open and yet being able to construct ONE query object.
		/// </summary>
		protected abstract string GetSqlCommand();


		#region DataAccess

		protected BoundingBox GetBoundingBox()
		{
			DateTime minTime = DateTime.MinValue;
			// Missing time columns widen the range to MinValue or MaxValue rather than failing.
			if (ContainColumn("min_time_stamp"))
			{
				if (ContainColumn("min_milliseconds"))
				{
					minTime = GetUtcDateTimeWithMilliSeconds("min_time_stamp", "min_milliseconds");
				}
				else
				{
					minTime = GetUtcDateTime("min_time_stamp");
				}
			}

			DateTime maxTime = DateTime.MaxValue;
			if (ContainColumn("max_time_stamp"))
			{
				if (ContainColumn("max_milliseconds"))
				{
					maxTime = GetUtcDateTimeWithMilliSeconds("max_time_stamp", "max_milliseconds");
				}
				else
				{
					maxTime = GetUtcDateTime("max_time_stamp");
				}
			}

			BoundingBox bb = new BoundingBox
			(
				GetDouble("min_longitude"),
				GetDouble("max_longitude"),
				GetDouble("min_latitude"),
				GetDouble("max_latitude"),
				GetDouble("min_altitude"),
				GetDouble("max_altitude"),
				0,
				0,
				minTime,
				maxTime
			);
			return bb;
		}

		public TrackPoint GetTrackPoint(IDataReader reader, string strPrefix)
		{
			DateTime timestamp;
			long dataID = 0;

			// Column presence is probed only on the first point of a run; later rows reuse the
			// cached answers, so every row in one result must share the same prefix and columns.
			if (_bContainsTrackDataID || (_bTrackPointRead == false && m_containsColumn(strPrefix + "track_data_id", reader)))
			{
				_bContainsTrackDataID = true;
				dataID = GetLong(reader, strPrefix + "track_data_id");
			}

			if (_bContainsMilliseconds || (_bTrackPointRead == false && m_containsColumn(strPrefix + "milliseconds", reader)))
			{
				_bContainsMilliseconds = true;
				timestamp = GetUTCDateTimeWithMilliSeconds(reader, strPrefix + "time_stamp", strPrefix + "milliseconds");
			}
			else
			{
				timestamp = GetUTCDateTime(reader, strPrefix + "time_stamp");
			}

			Position pos = new Position(
					GetDouble(reader, strPrefix + "longitude"),
					GetDouble(reader, strPrefix + "latitude"),
					GetDouble(reader, strPrefix + "altitude")
			);

			Velocity vel = new Velocity(
					GetDouble(reader, strPrefix + "ground_speed"),
					GetDouble(reader, strPrefix + "heading")
			);

			bool valid = true;
			if (_bContainsValid || (_bTrackPointRead == false && m_containsColumn(strPrefix + "valid", reader)))
			{
				_bContainsValid = true;
				valid = GetBool(reader, strPrefix + "valid");
			}
			_bTrackPointRead = true;

			return new TrackPoint(pos, vel, timestamp, valid, dataID);
		}

		protected TrackPoint GetTrackPoint()
		{
			return GetTrackPoint(_reader, string.Empty);
		}
		protected TrackPoint GetTrackPoint(string strPrefix)
		{
			return GetTrackPoint(_reader, strPrefix);
		}

		public virtual TrackPoint GetTrackPointv5(System.Data.IDataReader reader)
		{
			// Longitude and latitude are stored as integers and converted by
			// DAODataConversion.IntToCoordinate; all named columns must exist or the indexer
			// throws.
			TrackPoint point = new TrackPoint(
				new Position(
					DAODataConversion.IntToCoordinate(GetInteger(reader, "longitude")),
					DAODataConversion.IntToCoordinate(GetInteger(reader, "latitude")),
					GetFloat(reader, "altitude")
				),
				new Velocity(
					GetFloat(reader, "ground_speed"),
					GetFloat(reader, "heading")
				),
				GetUTCDateTimeWithMilliSeconds(reader, "time_stamp", "milliseconds"),
				GetBool(reader, "valid"),
				GetLong(reader, "track_data_id")
			);
			return point;
		}

		protected TrackPoint GetTrackPointv5()
		{
			return GetTrackPointv5(_reader);
		}

		public virtual TrackPoint GetTrackPointV6(System.Data.IDataReader reader)
		{
			TrackPoint point = new TrackPoint(
				new Position(
					DAODataConversion.IntToCoordinate(GetInteger(reader, "longitude")),
					DAODataConversion.IntToCoordinate(GetInteger(reader, "latitude")),
					GetFloat(reader, "altitude")
				),
				new Velocity(
					GetFloat(reader, "ground_speed"),
					GetFloat(reader, "heading")
				),
				GetUTCDateTimeWithMilliSeconds(reader, "time_stamp", "milliseconds"),
				GetBool(reader, "valid"),
				TPKeyV6.CreateID(GetInteger(reader, "track_info_id"), GetInteger(reader, "sequence_num"))
			);
			return point;
		}

		protected TrackPoint GetTrackPointV6()
		{
			return GetTrackPointV6(_reader);
		}



		protected Double GetDouble(string strFiledName)
		{
			return m_GetDouble(_reader[strFiledName]);
		}

		public static Double GetDouble(IDataReader reader, string strFieldName)
		{
			return m_GetDouble(reader[strFieldName]);
		}

		private static Double m_GetDouble(object item)
		{
			Double ret = 0.0;
			if (item != System.DBNull.Value)
				ret = (Double)item;
			return ret;
		}

		protected float GetFloat(IDataReader reader, string strFieldName)
		{
			return m_GetFloat(reader[strFieldName]);
		}

		protected float GetFloat(string strFiledName)
		{
			return m_GetFloat(_reader[strFiledName]);
		}

		private static float m_GetFloat(object item)
		{
			float ret = 0.0f;
			if (item != System.DBNull.Value)
				ret = Convert.ToSingle(item);
			return ret;
		}

		protected DateTime GetUtcDateTimeWithMilliSeconds(string strFieldName, string strMilliSecondsFiledName)
		{
			return m_GetUtcDateTime(_reader[strFieldName], _reader[strMilliSecondsFiledName]);
		}

		public static DateTime GetUTCDateTimeWithMilliSeconds(IDataReader reader, string strFieldName, string strMilliSecondsFiledName)
		{
			return m_GetUtcDateTime(reader[strFieldName], reader[strMilliSecondsFiledName]);
		}

		protected DateTime GetUtcDateTime(string strFieldName)
		{
			return m_GetUtcDateTime(_reader[strFieldName], null);
		}

		public static DateTime GetUTCDateTime(IDataReader reader, string strFieldName)
		{
			return m_GetUtcDateTime(reader[strFieldName], null);
		}

		/// <summary>
		/// DBNull gives DateTime.MinValue. Byte arrays are parsed as UTF-8 text with invariant
		/// culture. The result is always marked Utc without shifting, and a separate milliseconds
		/// value replaces the time's own.
		/// </summary>
		private static DateTime m_GetUtcDateTime(object item, object itemMilliSeconds)
		{
			DateTime dtTime;


			if (item == System.DBNull.Value)
				dtTime = System.DateTime.MinValue;
			else if (item is byte[])
			{
				string str = System.Text.Encoding.UTF8.GetString((byte[])item);

				if (!DateTime.TryParse(str, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out dtTime))
				{
					throw new FormatException("'" + str + "' is not recognized as DateTime");
				}
			}
			else
				dtTime = (DateTime)item;

			int millisecond = 0;
			if (itemMilliSeconds == null)
			{
				millisecond = dtTime.Millisecond;
			}
			else
			{
				// A DBNull milliseconds column becomes 0; a value outside 0..999 makes the
				// DateTime constructor throw.
				millisecond = m_GetInteger(itemMilliSeconds);
			}

			return new DateTime(dtTime.Year, dtTime.Month, dtTime.Day, dtTime.Hour, dtTime.Minute, dtTime.Second, millisecond, DateTimeKind.Utc);
		}

		/// <summary>
		/// Does the data set contain a data column?
		/// This method is useful when composing SELECT SQL Statements and executing stored procedures/functions.
		/// </summary>
		/// <param name="strColumnName">The name of the column_data column to search for</param>
		public bool ContainColumn(string strColumnName)
		{
			bool bContainsColumn = false;
			// Cached per name until the next Execute, so the reader's column set is scanned once
			// per name.
			if (!_diContainsColumn.TryGetValue(strColumnName, out bContainsColumn))
			{
				bContainsColumn = m_containsColumn(strColumnName, _reader);
				_diContainsColumn[strColumnName] = bContainsColumn;
			}
			return bContainsColumn;
		}

		private static bool m_containsColumn(string strColumnName, IDataReader reader)
		{
			bool bCont = false;
			int iFieldCount = reader.FieldCount;

			for (int i = 0; i < iFieldCount; i++)
			{
				// Case-insensitive compare, matching how the indexer normally resolves names.
				if (string.Compare(reader.GetName(i), strColumnName, true) == 0)
				{
					bCont = true;
					break;
				}
			}
			return bCont;
		}
		protected string GetString(string strFieldName)
		{
			return m_GetString(_reader[strFieldName]);
		}

		public static string GetString(IDataReader reader, string strFieldName)
		{
			return m_GetString(reader[strFieldName]);
		}

		private static string m_GetString(object item)
		{
			string ret = null;
			
			if (item != System.DBNull.Value)
				ret = item as string;

			return ret;
		}

		protected Guid GetGuid(string strFieldName)
		{
			return m_GetGuid(_reader[strFieldName]);
		}

		public static Guid GetGuid(IDataReader reader, string strFieldName)
		{
			return m_GetGuid(reader[strFieldName]);
		}

		private static Guid m_GetGuid(object item)
		{
			Guid guid = Guid.Empty;

			if (item != System.DBNull.Value)
				guid = new Guid(item as string);

			return guid;
		}

		protected byte[] GetBlob(string strFiledName)
		{
			return m_getBlob(_reader[strFiledName]);
		}

		protected byte[] GetBlob(IDataReader reader, string strFieldName)
		{
			return m_getBlob(reader[strFieldName]);
		}

		private static byte[] m_getBlob(object item)
		{
			byte[] ret = null;

			if (item != System.DBNull.Value)
			{
				try
				{
					ret = (byte[])item;
				}
				catch (InvalidCastException)
				{
					_nlog.Error("Error trying to parse byte[] from DB. Item = {0}", item);
					ret = null;
				}
			}

			return ret;
		}
		protected bool GetBool(string strFieldName)
		{
			return m_GetBool(_reader[strFieldName]);

		}
		protected static bool GetBool(IDataReader reader, string strFieldName)
		{
			return m_GetBool(reader[strFieldName]);
		}

		private static bool m_GetBool(object item)
		{
			bool ret = false;
			if (item != System.DBNull.Value)
			{
				try
				{
					// Only 1 counts as true; 2 or unconvertible values give false.
					ret = (Convert.ToInt32(item) == 1);
				}
				catch (Exception)
				{
				}
			}

			return ret;
		}

		protected int GetInteger(string strFieldName)
		{
			return m_GetInteger(_reader[strFieldName]);
		}

		public static int GetInteger(IDataReader reader, string strFieldName)
		{
			return m_GetInteger(reader[strFieldName]);
		}

		private static int m_GetInteger(object item)
		{
			int ret = 0;
			if (item != System.DBNull.Value)
				ret = Convert.ToInt32(item);
			return ret;
		}


		protected long GetLong(string strFieldName)
		{
			return m_GetLong(_reader[strFieldName]);
		}
		public static long GetLong(IDataReader reader, string strFieldName)
		{
			return m_GetLong(reader[strFieldName]);
		}

		private static long m_GetLong(object item)
		{
			long ret = 0;
			if (item != System.DBNull.Value)
				ret = Convert.ToInt64(item);
			return ret;
		}

		public virtual Type GetSystemType(string strFieldName)
		{
			return m_GetSystemType(_reader[strFieldName]);
		}

		public static Type GetSystemType(IDataReader reader, string strFieldName)
		{
			return m_GetSystemType(reader[strFieldName]);
		}

		private static Type m_GetSystemType(object item)
		{
			Type ret = null;
			if (item != System.DBNull.Value)
			{
				try
				{
					ret = Type.GetType((string)item);
				}
				catch (Exception)
				{
					ret = null;
				}
			}
			return ret;
		}


		public virtual object GetValueData(string strValueField, string strTypeField)
		{
			return m_GetValueData(_reader, strValueField, strTypeField);
		}

		public virtual object GetValueData(IDataReader reader, String strValueField, string strTypeField)
		{
			return m_GetValueData(reader, strValueField, strTypeField);
		}

		private static object m_GetValueData(IDataReader reader, String strValueField, string strTypeField)
		{
			object val = null;

			strValueField = (strValueField == null) ? "value_data" : strValueField;
			strTypeField = (strTypeField == null) ? "value_type" : strTypeField;

			#region datatype definitions
			//int
			//double 
			//string
			//datetime
			//bool
			#endregion

			string strType = m_GetString(reader[strTypeField]);
			string strValue = m_GetString(reader[strValueField]);

			if ((strType != null) && (strValue != null))
			{
				if (strType == typeof(int).ToString())
				{
					val = Int32.Parse(strValue);
				}
				else if (strType == typeof(string).ToString())
				{
					val = strValue;
				}
				else if (strType == typeof(double).ToString())
				{
					// LCID 1033 fixes '.' as decimal separator whatever the server culture.
					val = double.Parse(strValue, new CultureInfo(1033).NumberFormat);
				}
				else if (strType == typeof(DateTime).ToString())
				{
					char[] delimiters = { '-', ' ', ':', '.' };
					// Expects "yyyy-MM-dd HH:mm:ss.fff", e.g. "2020-01-02 03:04:05.6" gives 6 ms;
					// fewer than seven parts throw.
					string[] strValues = strValue.Split(delimiters);
					DateTime dateValue = new DateTime(Int32.Parse(strValues[0]),
													  Int32.Parse(strValues[1]),
													  Int32.Parse(strValues[2]),
													  Int32.Parse(strValues[3]),
													  Int32.Parse(strValues[4]),
													  Int32.Parse(strValues[5]),
													  Int32.Parse(strValues[6]),
													  DateTimeKind.Utc);
					val = dateValue;
				}
				else if (strType == typeof(bool).ToString())
				{
					int bVal = Int32.Parse(strValue);
					val = (bVal == 1) ? true : false;
				}
				else
				{
					val = strValue;
				}

			}
			return val;
		}



		protected bool IsDBNull(string strFieldName)
		{
			return _reader[strFieldName] == System.DBNull.Value;
		}

		public static bool IsDBNull(IDataReader reader, string strFieldName)
		{
			return reader[strFieldName] == System.DBNull.Value;
		}

		#endregion

		protected static string EscapeString(string strValue)
		{
			return DAOBase.EscapeString(strValue);
		}

		/// <summary>
		/// Specifies an MS SQL Index Hint if executing MS SQL. This method is used when generating the SQL query string.
		/// </summary>
		/// <param name="indexName">The name of the index to use in the query</param>
		/// <param name="bForce">True if the index hint should be enforcing, False if not</param>
		/// <returns>The appropriate string for the index hint if executing MS SQL, else an empty string.</returns>
		protected static string IndexHint(string indexName, bool bForce, IndexHintTarget target)
		{
			if (DAOFactory.DatabaseType == "MSSQL" && target != IndexHintTarget.MySQL)
			{
				// Index hints are valid only for SQL Server release version 10.0 (MS SQL Server 2008) and up
				try
				{
					// A version string that cannot be parsed throws ArgumentException or
					// FormatException; only ArgumentException falls through to an empty hint.
					if (new Version(DAOFactory.DatabaseServerVersion).Major >= 10)
					{
						if (!string.IsNullOrEmpty(indexName))
						{
							return string.Format("WITH(INDEX({0}){1})", indexName, bForce ? ",FORCESEEK" : "");
						}
						else if (bForce)
						{
							return string.Format("WITH(FORCESEEK)");
						}
					}
				}
				catch (ArgumentException) { }
			}
			return string.Empty;
		}

		// Helper functions


		protected DateTime GetSingleDate(string strColumn)
		{
			// Returns the current UTC time when there is no row or the first value is DBNull.
			DateTime dtRet = DateTime.UtcNow;

			foreach (IDataReader reader in Execute())
			{
				if (reader[strColumn] == System.DBNull.Value)
					break;

				dtRet = GetUTCDateTime(reader, strColumn);
				break;
			}
			return dtRet;
		}

		// Intialize current DAO
		protected void m_resetCachedValues()
		{
			_bTrackPointRead = false;
			_bContainsMilliseconds = false;
			_bContainsTrackDataID = false;
			_bContainsValid = false;
			_diContainsColumn = new Dictionary<string, bool>();
		}
	}


	/// <summary>
	/// Helper class that contains the DB Connector object as well as the IDataReader
	/// object so that we can release it later. To avoid exposing the members to non-
	/// trusted classes, they are not available as properties and since it's an internal 
	/// class only DAO:s will be able to use them anyway.
	/// </summary>
	internal class ConnContainer : IDisposable
	{
		private DAOConnector		m_daoConn		=	null;
		private IDataReader			m_dbReader		=	null;

		internal ConnContainer(DAOConnector daoConn, IDataReader dbReader)
		{
			m_daoConn	=	daoConn;
			m_dbReader	=	dbReader;

			// Make sure the DAO Connector knows that it handles the execution of this command
			m_daoConn.SetExecutingReader(m_dbReader);
		}

		#region IDisposable Members

		public void Dispose()
		{
			if(m_dbReader != null)
			{
				m_dbReader.Close();
				m_dbReader	=	null;
			}
			
			if(m_daoConn != null)
			{
				// The reader is closed above, so the connection goes back to the pool without an
				// open reader.
				m_daoConn.SetExecutingReader(null);
                DAOFactory.ReleaseConnection(m_daoConn); // db pool
				m_daoConn	=	null;
			}
		}

		#endregion
	}
}
