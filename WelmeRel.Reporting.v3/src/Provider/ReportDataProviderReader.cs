using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Reflection;
using WelmeRel.Reporting.v3.DAO;

namespace WelmeRel.Reporting.v3.Provider
{
	/// <summary>
	/// A provider kind: a loadable class derived from ReportDataProvider.
	/// </summary>
	public class ReportDataProviderType
	{
		public ReportDataProviderType(LoadableType loadableType, ReportDataProvider provider)
		{
			LoadableType = loadableType;
			Provider = provider;
		}

		public LoadableType LoadableType { get; private set; }

		/// <summary>
		/// A new (not stored) provider of the kind.
		/// </summary>
		public ReportDataProvider Provider { get; private set; }
	}

	/// <summary>
	/// Reads the report data providers.
	/// </summary>
	public class ReportDataProviderReader
	{
		private static ReportDataProviderDAOSQL DAO
		{
			get { return ReportingDAOFactory.GetDAOFactory().GetReportDataProviderDAO(); }
		}

		/// <summary>
		/// The providers that are not deleted.
		/// </summary>
		public IEnumerable<ReportDataProvider> GetAll()
		{
			List<ReportDataProvider> lstProviders = new List<ReportDataProvider>();
			foreach (int iID in DAO.GetAllIDs())
			{
				ReportDataProvider provider = m_Load(iID);
				if (provider != null)
					lstProviders.Add(provider);
			}
			return lstProviders;
		}

		/// <summary>
		/// The provider with the ID (of its own class); throws NotFoundException when there is none.
		/// </summary>
		public ReportDataProvider GetByID(int iID)
		{
			return (ReportDataProvider)BOItem.CreateBoItem("reportv3_data_provider", "report_data_provider_id", iID);
		}

		public int GetIDByName(string strName)
		{
			return DAO.GetIDByName(strName);
		}

		/// <summary>
		/// The providers whose query the query uses (directly or through the queries it depends on).
		/// </summary>
		public IEnumerable<ReportDataProvider> GetByQuery(Query query)
		{
			List<ReportDataProvider> lstProviders = new List<ReportDataProvider>();
			if (query == null)
				return lstProviders;

			List<int> lstQueryIDs = new List<int>();
			lstQueryIDs.Add(query.ID);
			foreach (Query dependency in query.GetDependencies())
			{
				if (!lstQueryIDs.Contains(dependency.ID))
					lstQueryIDs.Add(dependency.ID);
				foreach (Query sub in dependency.GetSubQueries())
				{
					if (!lstQueryIDs.Contains(sub.ID))
						lstQueryIDs.Add(sub.ID);
				}
			}

			foreach (ReportDataProvider provider in GetAll())
			{
				if (provider.QueryID > 0 && lstQueryIDs.Contains(provider.QueryID))
					lstProviders.Add(provider);
			}
			return lstProviders;
		}

		/// <summary>
		/// The provider kinds (loadable classes derived from ReportDataProvider).
		/// </summary>
		public IEnumerable<ReportDataProviderType> GetTypes()
		{
			List<ReportDataProviderType> lstTypes = new List<ReportDataProviderType>();
			TypeCollection types = new TypeCollection();
			types.LoadByBaseType(typeof(ReportDataProvider));
			foreach (LoadableType type in types)
			{
				ReportDataProvider provider = null;
				try
				{
					provider = TypeManager.Load(type, false) as ReportDataProvider;
				}
				catch (LoadException)
				{
				}
				if (provider != null)
					lstTypes.Add(new ReportDataProviderType(type, provider));
			}
			return lstTypes;
		}

		private static ReportDataProvider m_Load(int iID)
		{
			try
			{
				return (ReportDataProvider)BOItem.CreateBoItem("reportv3_data_provider", "report_data_provider_id", iID);
			}
			catch (NotFoundException)
			{
				return null;
			}
		}
	}
}
