/*
 * Read-only query front end for script apps, click scripts and script app references. Each public
 * method hands its arguments unchanged to the AppScriptReaderDAOSQL that the constructor stores in
 * the base class's DaoBaseObject, and returns that object's result as is.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;

namespace WelmeRel.Online.Scripting
{
	public class AppScriptReader : BOReaderBase, Privitix.IBORepresentationReaderTypeProvider
	{
		public Type RepresentingBOType
		{
			// Reports ClickScriptBag as the business-object type this reader represents, through
			// IBORepresentationReaderTypeProvider.
			get { return typeof(ClickScriptBag); }
		}

		/// <summary>
		/// Casts DaoBaseObject on every access, so every query relies on the constructor's
		/// assignment; any other object put there later would make each call fail with an invalid
		/// cast.
		/// </summary>
		private WelmeRel.Online.Scripting.DAO.AppScriptReaderDAOSQL m_DAO{get{return(WelmeRel.Online.Scripting.DAO.AppScriptReaderDAOSQL)DaoBaseObject;}}

        public AppScriptReader()
		{
			this.DaoBaseObject = new WelmeRel.Online.Scripting.DAO.AppScriptReaderDAOSQL();
		}

		public virtual IEnumerable<Privitix.IBORepresentation> GetByApplication(int iApplicationID)
		{
			return m_DAO.GetByApplication(iApplicationID);
		}

		public virtual IEnumerable<ClickScriptBag> GetClickScriptsByApplicationAndScriptApp(int iApplicationID, int iScriptAppID)
		{
			return m_DAO.GetClickScriptsByApplicationAndScriptApp(iApplicationID, iScriptAppID);
		}

		public virtual IEnumerable<ScriptAppBag> GetScriptAppsByApplication(int iApplicationID)
		{
			return m_DAO.GetScriptAppsByApplication(iApplicationID);
		}

		/// <summary>
		/// Both flags go straight to the DAO, which decides which reference kinds each one selects.
		/// </summary>
		public virtual List<ScriptAppReference> GetReferencesByScriptApp(int iScriptAppID, bool bExplicit, bool bImplicit)
		{
			return m_DAO.GetReferencesByScriptApp(iScriptAppID, bExplicit, bImplicit);
		}

		/// <summary>
		/// Returns ClickScriptBags visible to the current User in the current Application that have exactly the given BOType value.
		/// </summary>
		public IEnumerable<ClickScriptBag> GetClickScriptsByType(string strBOType, int[] arrApplicationIDs, bool bEnabledOnly)
		{
			return m_DAO.GetClickScriptsByType(strBOType, arrApplicationIDs, bEnabledOnly);
		}
	}
}
