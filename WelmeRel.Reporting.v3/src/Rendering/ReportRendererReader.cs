/*
 * Reads installed report renderers: each lookup first runs a query on the reader's DAO, then
 * returns the ReportRenderer instances the base reader yields. GetInstanceID gives the base reader
 * each instance's ID from the report_renderer_id column.
 */
using System;
using System.Collections.Generic;
using Privitix;
using Privitix.Reflection;
using WelmeRel.Reporting.v3.DAO;

namespace WelmeRel.Reporting.v3.Rendering
{
	/// <summary>
	/// Lists the installed report renderers (rows of reportv3_renderer with their loadable types).
	/// </summary>
	public class ReportRendererReader : TypeInstanceReader, IBORepresentationReader
	{
		public ReportRendererReader()
		{
			DaoBaseObject = new ReportRendererReaderDAOSQL();
		}

		private ReportRendererReaderDAOSQL DAO
		{
			get { return (ReportRendererReaderDAOSQL)DaoBaseObject; }
		}

		public IEnumerable<ReportRenderer> GetAll()
		{
			DAO.GetAll();
			return new List<ReportRenderer>(GetInstancesOf<ReportRenderer>());
		}

		/// <summary>
		/// The renderer with the ID; throws NotFoundException when there is none.
		/// </summary>
		public ReportRenderer GetById(int iID)
		{
			DAO.GetById(iID);
			// Only the first instance is returned; with none, the loop ends and the throw below
			// runs.
			foreach (ReportRenderer renderer in GetInstancesOf<ReportRenderer>())
				return renderer;
			throw new Privitix.DAO.NotFoundException("Report renderer ID = " + iID + " does not exist");
		}

		protected override int GetInstanceID(Dictionary<string, object> dicArguments)
		{
			object o;
			// A missing key, null or DBNull gives 0, e.g. a row whose report_renderer_id is NULL.
			if (dicArguments.TryGetValue("report_renderer_id", out o) && o != null && !(o is DBNull))
				return Convert.ToInt32(o);
			return 0;
		}

		IEnumerable<IBORepresentation> IBORepresentationReader.GetByApplication(int iApplicationID)
		{
			// iApplicationID is not used, so every installed renderer is listed for any
			// application.
			foreach (ReportRenderer renderer in GetAll())
				yield return renderer;
		}
	}
}
