using System;
using System.Data;
using Privitix.DAO;

namespace Privitix.Directory.DAO {
	public abstract class ReferrersDAOSQL : DAOList {
		private const string m_strTableName = "referrer";
		/// <summary>
		/// Decremented before each use, so the first added row gets ref_id -2 and the next gets -3.
		/// </summary>
		private int m_iTmpID = -1;
		public ReferrersDAOSQL()
			:
			base(m_strTableName) {
		}

		protected abstract void NewAllowedReferrerSite(int iTmpID);

		/// <summary>
		/// Adds the site only if no live row fuzzily matches it. The new row's negative temporary
		/// id is then passed to NewAllowedReferrerSite.
		/// </summary>
		public virtual void AddAllowedRefererSite(Uri uriAllowedReferrerSite) {
			if (false == uriAllowedReferrerSite.AbsoluteUri.EndsWith("/")) {
				uriAllowedReferrerSite = new Uri(uriAllowedReferrerSite.AbsoluteUri + "/");
			}
			DataRow foundRow = FindFuzzyUriRow(uriAllowedReferrerSite);

			if (foundRow == null) {
				DataRow dataRow = this.BaseTable.NewRow();
				this.SetInteger(dataRow, "ref_id", --this.m_iTmpID);
				this.SetUri(dataRow, "ref_url", uriAllowedReferrerSite);

				this.BaseTable.Rows.Add(dataRow);

				this.NewAllowedReferrerSite(m_iTmpID);
			}
		}

		/// <summary>
		/// Only marks the first fuzzily matching row Deleted; the row stays in BaseTable, and the
		/// indexer still reaches it.
		/// </summary>
		public virtual void RemoveAllowedReferrerSite(Uri uriAllowedReferrerSite) {
			DataRow foundRow = FindFuzzyUriRow(uriAllowedReferrerSite);
			if (foundRow != null) {
				foundRow.Delete();
			}
		}

		public virtual System.Data.DataRow FindFuzzyUriRow(Uri strValueName) {
			System.Data.DataRow result = null;
			foreach (System.Data.DataRow row in this.BaseTable.Rows) {
				if (row.RowState == DataRowState.Deleted) {
					continue;
				}

				if (m_FuzzyUrlCompare(this.GetString("ref_url", row), strValueName.ToString())) {
					result = row;
					break;
				}
			}
			return result;
		}

		public override object this[int index] {
			get {
				// The index counts all rows, including those marked Deleted; a deleted row gives the URI
				// it had before its removal.
				DataRow row = this.BaseTable.Rows[index];
				return new Uri(m_GetString(row["ref_url", row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Default]));
			}
		}

		protected override Type GetItemType() {
			return typeof(System.Uri);
		}

		private static bool m_FuzzyUrlCompare(string url0, string url1) {
			url0 = url0.Trim().ToLower();
			url1 = url1.Trim().ToLower();

			int indexOf = url0.IndexOf("http://");
			if (indexOf == 0) {
				url0 = url0.Substring("http://".Length);
			}

			indexOf = url1.IndexOf("http://");
			if (indexOf == 0) {
				url1 = url1.Substring("http://".Length);
			}

			indexOf = url0.IndexOf("www.");
			if (indexOf == 0) {
				url0 = url0.Substring("www.".Length);
			}

			indexOf = url1.IndexOf("www.");
			if (indexOf == 0) {
				url1 = url1.Substring("www.".Length);
			}

			indexOf = url0.LastIndexOf('/');
			if (indexOf != -1) {
				url0 = url0.Substring(0, indexOf);
			}

			indexOf = url1.LastIndexOf('/');
			if (indexOf != -1) {
				url1 = url1.Substring(0, indexOf);
			}

			return (string.Compare(url0, url1) == 0);
		}
	}
}
