using System;
using System.Collections.Generic;
using Privitix;
using Privitix.DAO;
using WelmeRel.Reporting.v3.DAO;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// Reads report definitions (with their query and layout) and their layout revisions.
	/// </summary>
	public class ReportDefinitionReader : BOReaderBase, IBORepresentationReader
	{
		public ReportDefinitionReader()
		{
			DaoBaseObject = new ReportDefinitionReaderDAO();
		}

		private ReportDefinitionReaderDAO DAO
		{
			get { return (ReportDefinitionReaderDAO)DaoBaseObject; }
		}

		public IEnumerable<ReportDefinition> GetAll()
		{
			return new List<ReportDefinition>(DAO.GetAll());
		}

		/// <summary>
		/// The definitions an application can use; which of them a role may use is decided by the
		/// role's access restrictions (_CreateReport).
		/// </summary>
		public IEnumerable<ReportDefinition> GetByApplication(int iApplicationID)
		{
			return GetAll();
		}

		/// <summary>
		/// The definition with the ID; throws NotFoundException when there is none.
		/// </summary>
		public ReportDefinition GetById(int iID)
		{
			return DAO.GetById(iID);
		}

		public ReportDefinition GetByGuid(Guid templateGuid)
		{
			return DAO.GetByGuid(templateGuid);
		}

		/// <summary>
		/// The definition with the layout of a stored revision, or null.
		/// </summary>
		public ReportDefinition GetRevision(int iRevisionID)
		{
			return DAO.GetRevision(iRevisionID);
		}

		/// <summary>
		/// The newest revision ID (0 for none) and the definition with its layout.
		/// </summary>
		public KeyValuePair<int, ReportDefinition> GetLatestRevision(int iID)
		{
			return DAO.GetLatestRevision(iID);
		}

		IEnumerable<IBORepresentation> IBORepresentationReader.GetByApplication(int iApplicationID)
		{
			foreach (ReportDefinition definition in GetByApplication(iApplicationID))
				yield return definition;
		}
	}
}
