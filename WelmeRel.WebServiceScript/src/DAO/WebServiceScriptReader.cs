/*
 * Reads and writes rows of the web_service_script table. The reader class runs SELECT queries by
 * application, by application plus script app, or over the whole table, and turns each row into a
 * WebServiceScriptBag. The writer class loads one row by ID, optionally limited to one
 * application, and exposes its columns as typed properties.
 */
using System;
using System.Collections.Generic;
using Privitix;
using Privitix.DAO;

using WelmeRel.Online.Scripting;


namespace WelmeRel.WebServiceScript.DAO
{
	public class WebServiceScriptReaderDAOSQL : Privitix.DAO.DAOReaderBase
	{
		/// <summary>
		/// Holds the query built by the most recent Get* call, so each call overwrites the one
		/// before.
		/// </summary>
		string m_strSQL = null;
		
		public WebServiceScriptReaderDAOSQL()
			: base()
		{
		}

		/// <summary>
		/// Returns whatever query the last Get* call stored, which is null before any of them has
		/// run.
		/// </summary>
		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}

		internal IEnumerable<WebServiceScriptBag> GetAll()
		{
			m_strSQL = "SELECT * FROM web_service_script;";			
			return ExecuteReader();
		}

		internal IEnumerable<WebServiceScriptBag> GetByApplication(int iApplicationID)
		{
			m_strSQL = String.Format("SELECT * FROM web_service_script WHERE application_id = {0}", iApplicationID);
			return ExecuteReader();
		}

		internal IEnumerable<WebServiceScriptBag> GetByApplicationAndScriptApp(int iApplicationID, int iScriptAppID)
		{
			m_strSQL = String.Format("SELECT * FROM web_service_script WHERE application_id = {0} AND script_app_id = {1}", iApplicationID, iScriptAppID);
			return ExecuteReader();
		}
		
		/// <summary>
		/// This is an iterator, so no row is read until the caller enumerates the result. Each row
		/// becomes a bag in the order: id, name, application, script, enabled flag, script app.
		/// </summary>
		protected IEnumerable<WebServiceScriptBag> ExecuteReader()
		{
			foreach (System.Data.IDataReader db in Execute())
			{
				yield return new WebServiceScriptBag(
					GetInteger(db, "web_service_script_id"),
					GetString(db, "name"),
					GetInteger(db, "application_id"),
					GetString(db, "script"),
					GetBool(db, "enabled"), GetInteger(db, "script_app_id"));
			}
		}
	}

	class WebServiceScriptWriterDAOSQL : Privitix.DAO.DAOItem
	{
		const string ServiceScriptTable = "web_service_script";

		public WebServiceScriptWriterDAOSQL()
			: base(ServiceScriptTable)
		{
		}

		/// <summary>
		/// Fills the item from the row with this ID. It throws NotFoundException when no row
		/// matches.
		/// </summary>
		public override void LoadByID(int iID)
		{
			string strSQL = String.Format("SELECT * FROM {0} WHERE web_service_script_id = {1}", ServiceScriptTable, iID);
			Fill(strSQL);

			if (IsBaseEmpty)
			{
				string strError = "Service script not found. ID=" + iID;
				throw new NotFoundException(strError);
			}
		}

		
		/// <summary>
		/// Matches the ID only within the given application. For example, ID 7 under application 2
		/// is not found when that row belongs to application 3.
		/// </summary>
		public virtual void LoadByID(int iID, int iApplicationID)
		{
			string strSQL = String.Format("SELECT * FROM {0} WHERE web_service_script_id = {1} and application_id = {2}", ServiceScriptTable, iID, iApplicationID);
			Fill(strSQL);

			if (IsBaseEmpty)
			{
				string strError = String.Format("Service script not found. ID= {0}, App={1}", iID, iApplicationID);
				throw new NotFoundException(strError);
			}
		}

		public String Name
		{
			get { return GetString("name"); }
			set { SetString("name", value); }
		}

		public int ApplicationID
		{
			get { return GetInteger("application_id"); }
			set { SetInteger("application_id", value); }
		}

		public String Script
		{
			get { return GetString("script"); }
			set { SetString("script", value); }
		}

		public bool Enabled
		{
			get { return GetBool("enabled"); }
			set { SetBool("enabled", value); }
		}

		public int ScriptAppID
		{
			get { return GetInteger("script_app_id"); }
			set { SetInteger("script_app_id", value); }
		}

		/// <summary>
		/// Always reports an empty business-object type, and any value assigned to it is discarded.
		/// </summary>
		public override string BOType
		{
			get { return String.Empty;}
			set {}
		}

	}	
}
