/*
 * Reads message_provider rows into ProviderBag objects and walks providers by execution_order.
 * Each method stores its SQL in m_strSQL right before calling Execute, and GetSqlCommand hands
 * that text to the base reader. m_BuildBag reads the reader's current row through the base
 * getters, so it is only called inside an Execute loop.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.Online.Net.DAO
{
	public class ProviderBagReaderDAO : DAOReaderBase
	{
		/// <summary>
		/// This is an iterator, so the query runs when enumeration starts. bo_type is compared with
		/// the type's full name, including its namespace.
		/// </summary>
		public IEnumerable<ProviderBag> GetByType(Type oType)
		{
			m_strSQL = "SELECT * FROM message_provider WHERE bo_type = '" + DAOBase.EscapeString(oType.FullName) + "'";
			foreach (IDataReader row in Execute())
			{
				yield return m_BuildBag();
			}
		}

		/// <summary>
		/// Only the first matching row is used; null means no provider has that ID.
		/// </summary>
		public ProviderBag GetByInstanceID(int iInstanceID)
		{
			ProviderBag bag = null;
			m_strSQL = "SELECT * FROM message_provider WHERE msg_prov_id = " + iInstanceID;
			foreach (IDataReader row in Execute())
			{
				bag = m_BuildBag();
				break;
			}
			return bag;
		}

		public int GetProviderMaxExecOrder()
		{
			int iMax = 0;
			m_strSQL = "SELECT MAX(execution_order) AS max_exec_order FROM message_provider";
			foreach (IDataReader row in Execute())
			{
				iMax = GetInteger(row, "max_exec_order");
				break;
			}
			// Returns 0 when the query yields no row.
			return iMax;
		}

		/// <summary>
		/// Nullable because MIN over an empty table yields NULL; the DBNull check leaves iMin null
		/// so that case differs from a real minimum.
		/// </summary>
		public int? GetProviderMinExecOrder()
		{
			int? iMin = null;
			m_strSQL = "SELECT MIN(execution_order) AS min_exec_order FROM message_provider";
			foreach (IDataReader row in Execute())
			{
				if (!IsDBNull(row, "min_exec_order"))
					iMin = GetInteger(row, "min_exec_order");
				break;
			}
			return iMin;
		}

		/// <summary>
		/// Picks the provider with the smallest execution_order strictly above the given one. For
		/// orders 10, 20 and 30, passing 20 gives the row with 30, and passing 30 gives null. If
		/// several rows share that order, only the first one read is returned.
		/// </summary>
		public ProviderBag GetNextChain(int iExecutionOrder)
		{
			m_strSQL = @"SELECT * 
					  FROM message_provider m
					 WHERE m.execution_order = (SELECT MIN(execution_order)
												FROM   message_provider
												WHERE  execution_order > " + iExecutionOrder + ")";
			ProviderBag bag = null;
			foreach (IDataReader row in Execute())
			{
				bag = m_BuildBag();
				break;
			}
			return bag;
		}

		/// <summary>
		/// Mirror of GetNextChain: picks the largest order strictly below the given one. For 10, 20
		/// and 30, passing 20 gives 10, and passing 10 gives null.
		/// </summary>
		public ProviderBag GetPreviousChain(int iExecutionOrder)
		{
			m_strSQL = @"SELECT * 
					  FROM message_provider m
					WHERE  m.execution_order = (SELECT MAX(execution_order)
												FROM   message_provider
												WHERE  execution_order < " + iExecutionOrder + ")";
			ProviderBag bag = null;
			foreach (IDataReader row in Execute())
			{
				bag = m_BuildBag();
				break;
			}
			return bag;
		}

		private ProviderBag m_BuildBag()
		{
			// The arguments must follow the ProviderBag constructor's parameter order, and the
			// column names must match message_provider.
			ProviderBag bag = new ProviderBag(
				GetInteger("msg_prov_id"),
				GetString("bo_type"),
				GetString("msg_prov_name"),
  				GetBool("enabled"),
				GetInteger("type_id"),
				GetUtcDateTime("created"),
				GetString("url"),
				GetString("username"),
				GetString("password"),
				GetInteger("call_interval"),
				GetLong("custom_long"),
				GetString("custom_string"),
				GetInteger("call_timeout"),
                GetString("route_label"),
                GetBool("default_provider"),
				false
				);
			return bag;
		}

		/// <summary>
		/// Holds the SQL for the next Execute; each public method overwrites it before running.
		/// </summary>
		private string m_strSQL = null;
		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}
	}
}
