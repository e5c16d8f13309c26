/*
 * Reads reports through a ReportReaderDAO that the constructor stores in the base class's
 * DaoBaseObject and the private DAO property casts back. The list methods copy each DAO result
 * into a new List; GetById and GetApplicationIDByReport return the DAO result directly. The
 * explicit interface method passes an application's reports on as IBORepresentation.
 */
using System.Collections.Generic;
using Privitix;
using Privitix.DAO;
using Privitix.Directory;
using WelmeRel.Reporting.v3.DAO;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// Reads reports with their parameter values and recipients.
	/// </summary>
	public class ReportReader : BOReaderBase, IBORepresentationReader
	{
		public ReportReader()
		{
			// The DAO property casts DaoBaseObject, so it must stay a ReportReaderDAO.
			DaoBaseObject = new ReportReaderDAO();
		}

		private ReportReaderDAO DAO
		{
			get { return (ReportReaderDAO)DaoBaseObject; }
		}

		public IEnumerable<Report> GetAll()
		{
			return new List<Report>(DAO.GetAll());
		}

		public IEnumerable<Report> GetByApplication(int iApplicationID)
		{
			return new List<Report>(DAO.GetByApplication(iApplicationID));
		}

		/// <summary>
		/// The reports of the current session's application.
		/// </summary>
		public IEnumerable<Report> GetByApplication()
		{
			// Needs a current session to take the application ID from.
			return GetByApplication(Session.CurrentSession.ApplicationID);
		}

		public IEnumerable<Report> GetByReportDefinition(int iReportDefinitionID)
		{
			return new List<Report>(DAO.GetByReportDefinition(iReportDefinitionID));
		}

		public IEnumerable<Report> GetByReportDefinitionAndApplication(int iReportDefinitionID, int iApplicationID)
		{
			return new List<Report>(DAO.GetByReportDefinitionAndApplication(iReportDefinitionID, iApplicationID));
		}

		/// <summary>
		/// The report with the ID; throws NotFoundException when there is none.
		/// </summary>
		public Report GetById(int iID)
		{
			return DAO.GetById(iID);
		}

		public int GetApplicationIDByReport(int iReportID)
		{
			return DAO.GetApplicationIDByReport(iReportID);
		}

		IEnumerable<IBORepresentation> IBORepresentationReader.GetByApplication(int iApplicationID)
		{
			// This is an iterator, so the DAO query runs on first enumeration, not when the method
			// is called.
			foreach (Report report in GetByApplication(iApplicationID))
				yield return report;
		}
	}
}
