/*
 * Reads device records and device statistics from SQL tables and turns each row into a DeviceBag
 * or DeviceUsageBag. Each query method writes its SQL into the shared m_strSQL field and then
 * enumerates Execute() from the base class; the GetSqlCommand override hands that field back.
 * Because most of these methods are iterators, the SQL is assigned only when the caller starts
 * enumerating, not at the call itself. All bag-producing queries end in ReaderToBag, which also
 * loads one-wire mappings per device and parses the phone number into an MSISDN.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.Directory.Security;

using Privitix.DAO;
using Privitix.Message;

using NLog;

namespace WelmeRel.Online.Directory.DAO
{
	public abstract class DeviceReaderDAOSQL: DAOReaderBase
	{
		
		private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();
		
		public DeviceReaderDAOSQL ()
		{
		}
		
		/// <summary>
		/// Holds the SQL for the query being run, shared by every query method, so one instance
		/// runs one query at a time.
		/// </summary>
		string m_strSQL = null;
		
		/// <summary>
		/// Counts devices per protocol and device type whose owner is active and whose time_stamp
		/// lies in the half-open range [dtStart, dtEnd). The LEFT JOIN keeps devices without a
		/// definition, so they are counted under a null device_type_name.
		/// </summary>
		public IEnumerable<DeviceUsageBag> GetUsage (DateTime dtStart, DateTime dtEnd)
		{
			m_strSQL = "SELECT d.protocol_id, dd.device_name as device_type_name, count(*) as device_count " +
				" FROM device d LEFT JOIN device_def dd ON d.dev_def_id = dd.dev_def_id " +
				" INNER JOIN users u ON d.owner_id = u.user_id " +
				" WHERE u.active = 1 " +
					" AND d.time_stamp >= " + BuildDateTimeString(dtStart) + 
					" AND d.time_stamp < " + BuildDateTimeString(dtEnd) +
				" GROUP BY d.protocol_id,dd.device_name; ";
			
			foreach(IDataReader reader in Execute()){
				yield return ReaderToUsageBag(reader);
			}
		}
		
		public IEnumerable<DeviceBag> GetByOwnerID(int iUserID){
			m_strSQL = "SELECT d.* FROM device d WHERE d.owner_id = "+iUserID;
			foreach(IDataReader reader in Execute()){
				yield return ReaderToBag(reader);
			}
		}
		
		/// <summary>
		/// DISTINCT collapses rows when the same owner id is passed more than once.
		/// </summary>
		public IEnumerable<DeviceBag> GetByOwnerIDs(IEnumerable<int> UserIDs)
		{
			string strIN = BuildWhereInSQLString(UserIDs);
			
			// An empty IN list would be invalid SQL, so the always-false WHERE 1=2 returns no rows
			// instead.
			if (String.IsNullOrEmpty(strIN))
			{
				this.m_strSQL = "SELECT * FROM device WHERE 1=2";
			}
			else
			{
				this.m_strSQL = "SELECT DISTINCT d.* FROM device d WHERE d.owner_id IN " + strIN;
			}
			
			foreach (IDataReader reader in Execute())
			{
				yield return ReaderToBag(reader);
			}
		}
		
		/// <summary>
		/// Returns the devices of every user holding the given tag, but only when that tag is of
		/// the role type (bo_type equal to RoleTagWriter's full name). A null hidden flag counts as
		/// visible.
		/// </summary>
		public IEnumerable<DeviceBag> GetByRoleID (int iRoleID){
			m_strSQL = 
				"SELECT d.*" +
				" FROM tag t" + 
				" JOIN tag_users tu ON t.tag_id = tu.tag_id"+
				" JOIN device d ON d.owner_id = tu.user_id"+
				" WHERE t.tag_id = "+iRoleID+
					" AND t.bo_type = '"+typeof(RoleTagWriter).FullName+"'"+
					" AND (t.hidden = 0 OR t.hidden IS NULL); ";
			foreach(IDataReader reader in Execute()){
				yield return ReaderToBag(reader);
			}
		}
		
		public IEnumerable<DeviceBag> GetByMessageFieldDictionary(int iMsgFieldDictID){
			m_strSQL = "SELECT d.* FROM device d WHERE d.msg_field_dict_id = "+iMsgFieldDictID;
			foreach(IDataReader reader in Execute()){
				yield return ReaderToBag(reader);
			}
		}
		
		/// <summary>
		/// Joins the owner so the owner_* aliases exist, which ReaderToBag(reader, true) needs.
		/// </summary>
		public IEnumerable<DeviceBag> GetByDeviceDefinition(int iDeviceDefinitionID){
			m_strSQL = "SELECT d.*" +
				", u.username AS owner_username, u.name AS owner_name, u.email AS owner_email" +
				" FROM device d" +
				" JOIN users u ON u.user_id = d.owner_id"+
				" WHERE d.dev_def_id = "+iDeviceDefinitionID;
			foreach(IDataReader reader in Execute()){
				yield return ReaderToBag(reader,true);
			}
		}
		
		/// <summary>
		/// Matches devices of one definition whose owner carries any of the tags. DISTINCT removes
		/// duplicates when an owner carries several of the listed tags.
		/// </summary>
		public IEnumerable<DeviceBag> GetByDeviceTypeInTags(int iDeviceDefinitionID, IEnumerable<int> TagsIDs)
		{
			string strIN = BuildWhereInSQLString(TagsIDs);
			
			if (String.IsNullOrEmpty(strIN))
			{
				this.m_strSQL = "SELECT * FROM device WHERE 1=2";
			}
			else
			{
				this.m_strSQL = "SELECT DISTINCT d.* FROM device d" +
					" JOIN tag_users tu ON tu.user_id = d.owner_id" +
					" WHERE d.dev_def_id = " + iDeviceDefinitionID +
					" AND tag_id IN " + strIN;
			}
			
			foreach (IDataReader reader in Execute())
			{
				yield return ReaderToBag(reader);
			}
		}
		
		public IEnumerable<DeviceBag> GetFullByDevicetypeInTags(int iDeviceDefinitionID, IEnumerable<int> TagsIDs)
		{
			string strIN = BuildWhereInSQLString(TagsIDs);
			
			if (String.IsNullOrEmpty(strIN))
			{
				this.m_strSQL = "SELECT * FROM device WHERE 1=2";
			}
			else
			{
				this.m_strSQL = "SELECT DISTINCT d.*" +
					", u.username AS owner_username, u.name AS owner_name, u.email AS owner_email" +
					" FROM device d" +
					" JOIN users u ON u.user_id = d.owner_id" +
					"  JOIN tag_users tu ON tu.user_id = d.owner_id" +
					" WHERE d.dev_def_id = " + iDeviceDefinitionID +
					" AND tag_id IN " + strIN;
			}
			
			foreach (IDataReader reader in Execute())
			{
				yield return ReaderToBag(reader,true);
			}
		}

		/// <summary>
		/// If either list yields an empty IN clause, the result is empty.
		/// </summary>
		public IEnumerable<DeviceBag> GetByDeviceTypesInTags(int[] arrDeviceDefinitionIDs, IEnumerable<int> TagsIDs)
		{
			string strWhereTags = BuildWhereInSQLString(TagsIDs);
			string strWhereDeviceDefinitions = BuildWhereInSQLString(arrDeviceDefinitionIDs);
			
			if (String.IsNullOrEmpty(strWhereTags) || String.IsNullOrEmpty(strWhereDeviceDefinitions))
			{
				this.m_strSQL = "SELECT * FROM device WHERE 1=2";
			}
			else
			{
				this.m_strSQL = "SELECT DISTINCT d.* FROM device d" +
					" JOIN tag_users tu ON tu.user_id = d.owner_id" +
					" WHERE d.dev_def_id IN " + strWhereDeviceDefinitions +
					" AND tag_id IN " + strWhereTags;
			}
			
			foreach (IDataReader reader in Execute())
			{
				yield return ReaderToBag(reader);
			}
		}

		/// <summary>
		/// Reaches the application through the owner's groups. DISTINCT stops an owner in several
		/// matching groups from repeating a device.
		/// </summary>
		public IEnumerable<DeviceBag> GetByDeviceTypeInApplication(int iDeviceDefinitionID, IEnumerable<int> ApplicationIDs)
		{
			string strIN = BuildWhereInSQLString(ApplicationIDs);
			
			if (String.IsNullOrEmpty(strIN))
			{
				this.m_strSQL = "SELECT * FROM device WHERE 1=2";
			}
			else
			{
				this.m_strSQL = "SELECT DISTINCT d.* FROM device d" +
					" JOIN user_groups ug ON ug.user_id = d.owner_id" +
					" JOIN groups g ON g.group_id = ug.group_id" +
					" WHERE d.dev_def_id = " + iDeviceDefinitionID +
					" AND g.application_id IN " + strIN;
			}
			
			foreach (IDataReader reader in Execute())
			{
				yield return ReaderToBag(reader);
			}
		}
		
		public IEnumerable<DeviceBag> GetByTags(IEnumerable<int> TagIDs)
		{
			string strIN = BuildWhereInSQLString(TagIDs);
			
			if (String.IsNullOrEmpty(strIN))
			{
				this.m_strSQL = "SELECT * FROM device WHERE 1=2";
			}
			else
			{
				this.m_strSQL = "SELECT DISTINCT d.* FROM device d" +
					" JOIN tag_users tu ON tu.user_id = d.owner_id" +
					" WHERE tu.tag_id IN " + strIN;
			}
			
			foreach (IDataReader reader in Execute())
			{
				yield return ReaderToBag(reader);
			}
		}
		
		public IEnumerable<DeviceBag> GetByApplication (int iApplicationID){
			m_strSQL = 
				"SELECT DISTINCT d.*" +
				" FROM device d" +
				" JOIN user_groups ug ON ug.user_id = d.owner_id"+
				" JOIN groups g ON ug.group_id = g.group_id" +
				" WHERE g.application_id = "+iApplicationID;
			foreach(IDataReader reader in Execute()){
				yield return ReaderToBag(reader);
			}
		}
		
		/// <summary>
		/// Does a substring search of the escaped text over seven device, device-type and owner
		/// columns, newest time_stamp first and then by username. The inner join on users drops
		/// devices without an owner row. The LEFT JOIN keeps devices without a definition
		/// searchable by their other fields.
		/// </summary>
		public IEnumerable<DeviceBag> GetByQuery(String strQuery)
		{
			strQuery = DAOReaderBase.EscapeString(strQuery);
			
			this.m_strSQL = "SELECT d.*" +
				", u.username AS owner_username, u.name AS owner_name, u.email AS owner_email" +
				" FROM device d" +
				" JOIN users u ON u.user_id = d.owner_id" +
				" LEFT JOIN device_def dd ON dd.dev_def_id = d.dev_def_id"+
				" WHERE d.imei LIKE '%"+strQuery+"%' OR d.phone_number LIKE '%"+strQuery+"%' OR d.protocol_id LIKE '%"+strQuery+"%' OR dd.device_name LIKE '%"+strQuery+"%' OR u.username LIKE '%"+strQuery+"%' OR u.name LIKE '%"+strQuery+"%' OR u.email LIKE '%"+strQuery+"%' ORDER BY d.time_stamp DESC, u.username ASC";
			
			foreach(IDataReader reader in Execute())
			{
				yield return ReaderToBag(reader, true);
			}
		}
		
		public IEnumerable<DeviceBag> GetActiveByQuery(String strQuery)
		{
			strQuery = DAOReaderBase.EscapeString(strQuery);
			
			this.m_strSQL = "SELECT d.*" +
				", u.username AS owner_username, u.name AS owner_name, u.email AS owner_email" +
				" FROM device d" +
				" JOIN users u ON u.user_id = d.owner_id" +
				" LEFT JOIN device_def dd ON dd.dev_def_id = d.dev_def_id"+
				" WHERE u.active = 1 AND ( d.imei LIKE '%"+strQuery+"%' OR d.phone_number LIKE '%"+strQuery+"%' OR d.protocol_id LIKE '%"+strQuery+"%' OR dd.device_name LIKE '%"+strQuery+"%' OR u.username LIKE '%"+strQuery+"%' OR u.name LIKE '%"+strQuery+"%' OR u.email LIKE '%"+strQuery+"%' ) ORDER BY d.time_stamp DESC, u.username ASC";
			
			foreach(IDataReader reader in Execute())
			{
				yield return ReaderToBag(reader, true);
			}
		}
		
		
		/// <summary>
		/// Selects devices owned by the user, or by a parent user linked to it in driver_id_status.
		/// A device must also either be a Plain-protocol device with a phone number, or have a
		/// definition offering the named gate command. LEFT JOINs keep Plain devices that have no
		/// commands, and DISTINCT collapses the rows those joins multiply.
		/// </summary>
		public IEnumerable<DeviceBag> GetByOwnerIDAndCommand(int iUserID, String strCommandName){
			m_strSQL = "SELECT DISTINCT d.* FROM device d " +
				"LEFT JOIN driver_id_status dis ON dis.parent_user_id = d.owner_id " +
				"LEFT JOIN device_def_gate_command ddgc ON ddgc.dev_def_id = d.dev_def_id " +
				"LEFT JOIN gate_command gc ON gc.gate_command_id = ddgc.gate_command_id " +
				"WHERE (d.owner_id = " + iUserID + " OR dis.child_user_id = " + iUserID + ") AND (" +
				" (d.phone_number IS NOT NULL AND d.protocol_id = 'Plain') " +
				" OR gc.name = '" + EscapeString(strCommandName) + "'" +
				" ) ORDER BY d.device_id ASC";
			foreach(IDataReader reader in Execute()){
				yield return ReaderToBag(reader);
			}
		}
		
		public IEnumerable<DeviceBag> GetAll()
		{
			this.m_strSQL = "SELECT * FROM device";
			
			foreach (IDataReader reader in this.Execute())
			{
				yield return ReaderToBag(reader);
			}
		}
		
		/// <summary>
		/// Returns the earliest min_time_stamp in track_info across owners in the application's
		/// groups. The value is read by base.GetSingleDate from the column aliased as
		/// SQL_DATE_FIELD.
		/// </summary>
		public DateTime GetInitialDate (int iApplicationId)
		{
			const string SQL_DATE_FIELD = "timestamp";
			
			m_strSQL = "SELECT MIN(min_time_stamp) as " + SQL_DATE_FIELD + " FROM track_info JOIN user_groups ON track_info.owner_id = user_groups.user_id JOIN groups ON user_groups.group_id = groups.group_id WHERE groups.application_id = '" + iApplicationId.ToString() + "'";
			
			return base.GetSingleDate(SQL_DATE_FIELD);
		}
		
		/// <summary>
		/// Tells whether the device's owner has any track_info span overlapping the calendar day of
		/// dtCurrent. For example, at 14:30 on day D the window is [D 00:00, D+1 00:00). A track
		/// from 23:00 on D-1 to 01:00 on D matches, because min &lt; end and max &gt;= start.
		/// </summary>
		public Boolean CheckDeviceActivity(int iDeviceId, DateTime dtCurrent)
		{
			Boolean bIsActive = false;
			
			DateTime startDate = dtCurrent.Date;
			DateTime endDate = dtCurrent.Date + TimeSpan.FromDays(1);
			
			const string SQL_RES_FIELD = "activity";
			m_strSQL = String.Format(
				"SELECT COUNT(*) AS {3} FROM device JOIN track_info ON device.owner_id = track_info.owner_id WHERE device.device_id = '{0}' AND track_info.min_time_stamp < {1} AND track_info.max_time_stamp >= {2} ",
				iDeviceId,
				BuildDateTimeString(endDate),
				BuildDateTimeString(startDate), SQL_RES_FIELD);
			
			// COUNT(*) gives one row, so only the first is read. With no rows the result stays
			// false.
			foreach (IDataReader reader in Execute())
			{
				bIsActive = (GetInteger(reader, SQL_RES_FIELD) > 0);
				break;
			}
			
			return bIsActive;
		}
		
		protected override string GetSqlCommand ()
		{
			return m_strSQL;
		}
		

		
		/// <summary>
		/// Maps a GetUsage row by its aliased columns device_type_name and device_count.
		/// </summary>
		public static DeviceUsageBag ReaderToUsageBag (IDataReader reader)
		{
			return new DeviceUsageBag(
				GetString (reader, "protocol_id"),
				GetString (reader, "device_type_name"),
				GetInteger (reader, "device_count"));
		}
		
		public static DeviceBag ReaderToBag (IDataReader reader)
		{
			return ReaderToBag(reader, false);
		}
		
		/// <summary>
		/// When bAdditionalData is true, the row must contain the owner_username, owner_name and
		/// owner_email aliases. Only the queries that join users and select these aliases pass
		/// true. Only this branch also reads longitude and latitude. Both branches run
		/// GetDeviceOneWireMappings, an extra lookup for every row read.
		/// </summary>
		public static DeviceBag ReaderToBag (IDataReader reader, Boolean bAdditionalData)
		{
			OneWireReader deviceOneWireReader = new OneWireReader();
			
			if (bAdditionalData)
			{
				return new DeviceBag (
				GetInteger (reader, "device_id"),
				GetUTCDateTime (reader, "created"),
				GetString (reader, "device_name"),
				GetBool (reader, "hide_position"),
				GetDouble(reader, "proximity"),
				GetString (reader, "IMEI"),
				m_TryGetDeviceMSISDN(reader),
				GetString (reader, "email"),
				GetString (reader, "apn"),
				GetString (reader, "gprs_username"),
				GetString (reader, "gprs_password"),
				GetInteger (reader, "device_settings_profile_id"),
				GetString (reader, "last_ip"),
				GetInteger (reader, "last_port"),
				GetString (reader, "static_ip"),
				GetInteger (reader, "static_port"),
				GetString (reader, "protocol_id"),
				GetInteger(reader, "protocol_version_id"),
				GetInteger (reader, "msg_field_dict_id"),
				GetInteger (reader, "dev_def_id"),
				GetInteger (reader, "mobile_network_id"),
				GetDouble (reader, "longitude"),
				GetDouble (reader, "latitude"),
				GetUTCDateTime (reader, "time_stamp"),
				GetInteger (reader, "owner_id"),
				GetString(reader, "owner_username"),
				GetString(reader, "owner_name"),
				GetString(reader, "owner_email"),
				GetString(reader, "device_password"),
				deviceOneWireReader.GetDeviceOneWireMappings(GetInteger(reader, "device_id")));
			}
			else
			{
				return new DeviceBag (
					GetInteger (reader, "device_id"),
					GetUTCDateTime (reader, "created"),
					GetString (reader, "device_name"),
					GetBool (reader, "hide_position"),
					GetDouble(reader, "proximity"),
					GetString (reader, "IMEI"),
					m_TryGetDeviceMSISDN(reader),
					GetString (reader, "email"),
					GetString (reader, "apn"),
					GetString (reader, "gprs_username"),
					GetString (reader, "gprs_password"),
					GetInteger (reader, "device_settings_profile_id"),
					GetString (reader, "last_ip"),
					GetInteger (reader, "last_port"),
					GetString (reader, "static_ip"),
					GetInteger (reader, "static_port"),
					GetString (reader, "protocol_id"),
					GetInteger(reader, "protocol_version_id"),
					GetInteger (reader, "msg_field_dict_id"),
					GetInteger (reader, "dev_def_id"),
					GetInteger (reader, "mobile_network_id"),
					GetUTCDateTime (reader, "time_stamp"),
					GetInteger (reader, "owner_id"),
					GetString(reader, "device_password"),
					deviceOneWireReader.GetDeviceOneWireMappings(GetInteger(reader, "device_id")));
			}
		}
		
		/// <summary>
		/// A phone number that fails to parse is logged with the device id and becomes
		/// MSISDN.Empty, so the row still yields a bag rather than ending the enumeration.
		/// </summary>
		private static MSISDN m_TryGetDeviceMSISDN(IDataReader reader)
		{
			String strPhoneNumber = GetString (reader, "phone_number");
			try {
				return MSISDN.Parse(strPhoneNumber);
			} catch (Exception e) {
				String strMessage = "Invalid phone number " + strPhoneNumber
					+ " for device " + GetInteger (reader, "device_id");
				m_nlog.ErrorException(strMessage, e );
			}
			
			return MSISDN.Empty;
		}
		
	}
	
}
