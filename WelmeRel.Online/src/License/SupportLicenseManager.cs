using System;
using System.Collections.Generic;
using Privitix.License;
using NLog;

namespace WelmeRel.Online.License
{
	/// <summary>
	/// Update &amp; Support state of one server. The server licences counted are the ones
	/// Privitix.License.LicenseManager counts (valid signature and usage, each licence once, no
	/// Express licence, not the excluded licence); each includes one year of Update &amp; Support
	/// from its date of purchase. Support licences (SupportAndUpdateLicense) count when their
	/// signature is valid and they are bound to this server ID; one credit pays Update &amp;
	/// Support of one licensed user for one year (365 days). All licences expire together: the
	/// expiration date is the last day up to which the credits pay every licence whose included
	/// year has ended. Without a counted server licence there is no support, and the expiration
	/// date is DateTime.MinValue.
	/// </summary>
	public class SupportLicenseManager
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		private const double DAYS_PER_CREDIT = 365.0;
		private const string EXPRESS_LICENSE_DESCRIPTION = "WelmeRel Express License";
		private const string EXCLUDED_LICENSE_ID = "00000000-0000-0000-0000-000100a98ac7";

		private string m_strServerID;
		private List<ServerLicense> m_lstServerLicenses = null;
		private DateTime? m_dtExpiration = null;

		public SupportLicenseManager(string strServerID)
		{
			m_strServerID = strServerID;
		}

		/// <summary>
		/// The date the Update &amp; Support of the server expires; DateTime.MinValue when no
		/// server licence is counted.
		/// </summary>
		public DateTime? GetExpirationDate()
		{
			m_Load();
			return m_dtExpiration;
		}

		/// <summary>
		/// Whole credits to buy to extend the support of every licence to one year after the
		/// expiration date, or to one year after dtDate when the support has expired by then.
		/// </summary>
		public int GetNecessaryCredit(DateTime dtDate)
		{
			double dblCredits = 0;
			foreach (SupportCreditCalculator calculator in GetCreditCalculationDetails(dtDate))
			{
				dblCredits += calculator.Credits;
			}
			return (int)Math.Ceiling(Math.Round(dblCredits, 2));
		}

		/// <summary>
		/// The extension that GetNecessaryCredit prices, one entry per counted server licence: it
		/// starts where the support of the licence ends and ends at the common new expiration
		/// date.
		/// </summary>
		public List<SupportCreditCalculator> GetCreditCalculationDetails(DateTime dtDate)
		{
			m_Load();
			List<SupportCreditCalculator> lstCalculators = new List<SupportCreditCalculator>();
			if (m_lstServerLicenses.Count == 0)
				return lstCalculators;

			DateTime dtExpiration = m_dtExpiration.Value;
			DateTime dtNewExpiration = (dtExpiration > dtDate.Date ? dtExpiration : dtDate.Date).AddYears(1);
			foreach (ServerLicense license in m_lstServerLicenses)
			{
				DateTime dtIncludedEnd = license.IssueDate.AddYears(1);
				DateTime dtStart = dtIncludedEnd > dtExpiration ? dtIncludedEnd : dtExpiration;
				DateTime dtEnd = dtStart > dtNewExpiration ? dtStart : dtNewExpiration;
				double dblCredits = license.LicensedUsers * (dtEnd - dtStart).Days / DAYS_PER_CREDIT;
				lstCalculators.Add(new SupportCreditCalculator(license.IssueDate, license.LicensedUsers, dtStart, dtEnd, dblCredits));
			}
			return lstCalculators;
		}

		/// <summary>
		/// Reads the licences once and works out the expiration date.
		/// </summary>
		private void m_Load()
		{
			if (m_lstServerLicenses != null)
				return;

			List<ServerLicense> lstServerLicenses = new List<ServerLicense>();
			List<Guid> lstLicenseIDs = new List<Guid>();
			LicenseReader reader = new LicenseReader();
			foreach (ServerLicense license in reader.LoadAll<ServerLicense>())
			{
				license.SetInternalKey();
				if (!license.IsValid || !new LicenseUsageCheck().IsValid(license))
				{
					m_nlog.Warn("Invalid server license skipped. {0}", license);
					continue;
				}
				if (lstLicenseIDs.Contains(license.LicenseID)
					|| license.Description.IndexOf(EXPRESS_LICENSE_DESCRIPTION) == 0
					|| license.LicenseID.ToString().IndexOf(EXCLUDED_LICENSE_ID) != -1
					|| license.LicensedUsers == 0)
				{
					continue;
				}
				lstLicenseIDs.Add(license.LicenseID);
				lstServerLicenses.Add(license);
			}

			int iCredit = 0;
			List<Guid> lstSupportLicenseIDs = new List<Guid>();
			foreach (SupportAndUpdateLicense license in reader.LoadAll<SupportAndUpdateLicense>())
			{
				license.SetInternalKey();
				if (!license.IsValid || license.ServerID != m_strServerID)
				{
					m_nlog.Warn("Support license not valid for server {0} skipped. {1}", m_strServerID, license);
					continue;
				}
				if (lstSupportLicenseIDs.Contains(license.LicenseID))
					continue;
				lstSupportLicenseIDs.Add(license.LicenseID);
				iCredit += license.Credit;
			}

			lstServerLicenses.Sort((a, b) => a.IssueDate.CompareTo(b.IssueDate));
			m_dtExpiration = lstServerLicenses.Count == 0 ? DateTime.MinValue : m_CalculateExpiration(lstServerLicenses, iCredit);
			m_lstServerLicenses = lstServerLicenses;
		}

		/// <summary>
		/// Spends the credits, as user days, on the licences in the order their included year
		/// ends; the expiration date is the last day that the credits reach. The licences are
		/// sorted by date of purchase.
		/// </summary>
		private static DateTime m_CalculateExpiration(List<ServerLicense> lstServerLicenses, int iCredit)
		{
			double dblUserDays = iCredit * DAYS_PER_CREDIT;
			DateTime dtExpiration = lstServerLicenses[0].IssueDate.AddYears(1);
			int iUsers = lstServerLicenses[0].LicensedUsers;
			for (int i = 1; i < lstServerLicenses.Count; i++)
			{
				DateTime dtIncludedEnd = lstServerLicenses[i].IssueDate.AddYears(1);
				double dblNeeded = (double)iUsers * (dtIncludedEnd - dtExpiration).Days;
				if (dblNeeded > dblUserDays)
					break;
				dblUserDays -= dblNeeded;
				dtExpiration = dtIncludedEnd;
				iUsers += lstServerLicenses[i].LicensedUsers;
			}
			return dtExpiration.AddDays(Math.Floor(dblUserDays / iUsers));
		}
	}

	/// <summary>
	/// One counted server licence and the Update &amp; Support extension priced for it.
	/// </summary>
	public class SupportCreditCalculator
	{
		public SupportCreditCalculator(DateTime dtPurchaseDate, int iLicensedUsers, DateTime dtStartDate, DateTime dtExpirationDate, double dblCredits)
		{
			PurchaseDate = dtPurchaseDate;
			LicensedUsers = iLicensedUsers;
			StartDate = dtStartDate;
			ExpirationDate = dtExpirationDate;
			Credits = dblCredits;
		}

		public DateTime PurchaseDate { get; private set; }

		public int LicensedUsers { get; private set; }

		/// <summary>
		/// Where the support of the licence ends now.
		/// </summary>
		public DateTime StartDate { get; private set; }

		public DateTime ExpirationDate { get; private set; }

		/// <summary>
		/// Credits that pay the extension from StartDate to ExpirationDate.
		/// </summary>
		public double Credits { get; private set; }
	}
}
