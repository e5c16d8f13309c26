using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Geo;


namespace WelmeRel.Online.Message.DAO
{
	/// <summary>
	/// Shared base for gate message readers; subclasses set strSQL before calling Execute.
	/// </summary>
	public abstract class GateMessageReaderBaseDAOSQL : DAOReaderBase, IGateMessageReaderDAO
	{
		protected string strSQL = null;

		/// <summary>
		/// Constructor
		/// </summary>
		protected GateMessageReaderBaseDAOSQL()
		{
		}

		public abstract IEnumerable<GateMessage> GetGateMessageByTrackInfo(int iTrackInfoID);

		/// <summary>
		/// Finds a track when its time span overlaps the range: its max time is at or after the
		/// start and its min time is at or before the end.
		/// </summary>
		internal int[] FindTrackInfoIDs(int iOwnerID, DateTime dtUtcStart, DateTime dtUtcEnd)
		{
			List<int> lstID = new List<int>();

			strSQL = @"SELECT ti.track_info_id 
					FROM track_info ti 
				   WHERE ti.owner_id = " + iOwnerID + @"
						 AND ti.deleted != 1
						 " + GetStartDateWhereStatement(dtUtcStart, "ti.max_time_stamp") + @"
						 " + GetEndDateWhereStatement(dtUtcEnd, "ti.min_time_stamp");

			foreach (IDataReader reader in Execute())
			{
				lstID.Add(GetInteger(reader, "track_info_id"));
			}

			return lstID.ToArray();
		}

		/// <summary>
		/// Adds a where statement for finding values greator than or equal to the specified start date.
		/// Filters DateTime.MinValue.
		/// </summary>
		protected string GetStartDateWhereStatement(DateTime dtUtcStart, string strFieldName)
		{
			// DateTime.MinValue means no lower bound, so no condition is added.
			return dtUtcStart != DateTime.MinValue ? "AND " + strFieldName + " >= " + DAOBase.BuildDateTimeString(dtUtcStart) : string.Empty;
		}

		/// <summary>
		/// Adds a where statement for finding values less than or equal to the specified stop date.
		/// Filters DateTime.MaxValue.
		/// </summary>
		protected string GetEndDateWhereStatement(DateTime dtUtcEnd, string strFieldName)
		{
			// DateTime.MaxValue means no upper bound, so no condition is added.
			return dtUtcEnd != DateTime.MaxValue ? "AND " + strFieldName + " <= " + DAOBase.BuildDateTimeString(dtUtcEnd) : string.Empty;
		}

		/// <summary>
		/// When bValid is false nothing is added, so valid and invalid rows are both returned.
		/// </summary>
		protected string GetValidWhereStatement(bool bValid, string strFieldName)
		{
			return bValid ? "AND " + strFieldName + " = 1" : string.Empty;
		}

		protected override string GetSqlCommand()
		{
			return strSQL;
		}
	}
}
