/*
 * Loads map_lib rows into the inherited base table, filtered by id, linked map data or application
 * groups, and yields each row as its own map library DAO. Call a Load method before enumerating
 * MapLibDao.
 */
using Privitix.DAO;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace Privitix.Map.DAO
{
	public abstract class MapSearchDAOSQL : DAOSearch
	{
		private const string m_strMapDataTable = "map_lib";

		public MapSearchDAOSQL()
		{
		}

		public virtual void LoadAll()
		{
			string whereSQL = "SELECT * FROM map_lib";
			this.Fill(whereSQL, base.BaseTableName);
		}

		public virtual void LoadByIdArr(IEnumerable<int> iArrId)
		{
			string inSQLString = DAOBase.BuildWhereInSQLString<int>(iArrId);
			// A null IN list skips the query, leaving the table as it was.
			if (inSQLString != null)
			{
				string whereSQL = "SELECT ml.* FROM map_lib ml WHERE ml.map_lib_id IN " + inSQLString;
				this.Fill(whereSQL, base.BaseTableName);
			}
		}

		public virtual void LoadByMapDataId(int iMapDataId)
		{
			string whereSQL = string.Concat("SELECT ml.* from map_lib ml JOIN map_lib_map_data mlmd ON mlmd.map_lib_id = ml.map_lib_id ", " AND mlmd.map_data_id = ", iMapDataId);
			this.Fill(whereSQL, base.BaseTableName);
		}

		public virtual void LoadByMapDataIdArr(IEnumerable<int> iArrMapDataId)
		{
			string whereInSQLString = DAOBase.BuildWhereInSQLString<int>(iArrMapDataId);
			if (whereInSQLString == null)
			{
				return;
			}
			// DISTINCT merges a map linked to several given ids, e.g. ids 3 and 7, into one row.
			string whereSQL = "SELECT DISTINCT ml.* from map_lib ml JOIN map_lib_map_data mlmd ON mlmd.map_lib_id = ml.map_lib_id " + " AND mlmd.map_data_id IN " + whereInSQLString;
			this.Fill(whereSQL, base.BaseTableName);
		}

		public virtual void LoadByApplication(int iAppId)
		{
			// Maps reach an application through groups; DISTINCT stops a map in two groups
			// appearing twice.
			string whereSQL = string.Concat("SELECT DISTINCT ml.* FROM map_lib ml JOIN maps_groups mg ON mg.map_lib_id = ml.map_lib_id JOIN groups g ON g.group_id = mg.group_id AND g.application_id = ", iAppId);
			this.Fill(whereSQL, base.BaseTableName);
		}

		public IEnumerable<MapLibDAOSQL> MapLibDao
		{
			get
			{
				// Rows are read only as the sequence is enumerated.
				DataTable myTable = this.BaseTable;
				foreach (DataRow dr in myTable.Rows)
				{
					// Clone copies just the schema, giving each DAO its own one-row table.
					DataTable tblRow = myTable.Clone();
					tblRow.TableName = "map_lib";
					tblRow.ImportRow(dr);
					MapLibDAOSQL libDao = MapDAOFactory.GetDAOFactory().GetMapLibDAO();
					libDao.SetTable(tblRow);
					yield return libDao;
				}
			}
		}
	}
}
